/*
 * Code-behind for the snippet manager window. While the view model reports unsaved changes, it
 * takes over mouse and arrow-key selection in the snippet list and routes it through SelectAsync,
 * so the view model can decide before leaving the current snippet. Closing is turned into hiding
 * after ConfirmLeaveAsync agrees, except once App.IsShuttingDown is set. It also moves focus to
 * named fields on request and turns Enter, comma and Backspace in the tag box into tag edits.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cliply.App.Services;
using Cliply.App.ViewModels;

namespace Cliply.App.Views;

public partial class ManagerWindow : Window
{
    private readonly ManagerViewModel _viewModel;
    /// <summary>
    /// Prevents a second confirmation from starting when close is requested again while the first
    /// one is still waiting.
    /// </summary>
    private bool _confirmingClose;

    public ManagerWindow(ManagerViewModel viewModel, ThemeService theme)
    {
        InitializeComponent();

        // The title bar is themed at SourceInitialized because the native window handle exists
        // from then on.
        SourceInitialized += (_, _) => theme.ApplyTitleBar(this);

        DataContext = _viewModel = viewModel;
        _viewModel.FocusRequested += OnFocusRequested;

        // Ctrl+F reuses the same focus path as a view-model request for "Search".
        InputBindings.Add(new KeyBinding(new RelayCommand(() => OnFocusRequested("Search")), Key.F, ModifierKeys.Control));
        SnippetList.PreviewMouseLeftButtonDown += SnippetList_PreviewMouseLeftButtonDown;
        SnippetList.PreviewKeyDown += SnippetList_PreviewKeyDown;
    }

    private void SnippetList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // When nothing is unsaved, clicks pass through to the list's own selection. Clicks that do
        // not land inside an item container with a snippet item are also ignored.
        if (!_viewModel.IsDirty
            || SnippetList.ContainerFromElement((DependencyObject)e.OriginalSource) is not System.Windows.Controls.ListBoxItem container
            || container.DataContext is not SnippetListItemViewModel item)
        {
            return;
        }

        // Handled stops the list from changing selection by itself. The task is discarded, and the
        // view model decides whether the switch happens.
        e.Handled = true;
        _ = _viewModel.SelectAsync(item);
    }

    private void SnippetList_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!_viewModel.IsDirty || _viewModel.Items.Count == 0)
        {
            return;
        }

        // With no selection the index is -1, so Up gives -2, which the clamp below turns into 0.
        // With 5 items and index 4 selected, Down gives 5, clamped to 4, so the last item is
        // selected again.
        var currentIndex = _viewModel.SelectedItem is null ? -1 : _viewModel.Items.IndexOf(_viewModel.SelectedItem);
        var targetIndex = e.Key switch
        {
            Key.Up => currentIndex - 1,
            Key.Down => currentIndex + 1,
            Key.Home => 0,
            Key.End => _viewModel.Items.Count - 1,
            _ => int.MinValue,
        };

        // int.MinValue marks every other key, which is left to the list's default handling.
        if (targetIndex == int.MinValue)
        {
            return;
        }

        e.Handled = true;
        targetIndex = Math.Clamp(targetIndex, 0, _viewModel.Items.Count - 1);
        _ = _viewModel.SelectAsync(_viewModel.Items[targetIndex]);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);

        if (App.IsShuttingDown)
        {
            return;
        }

        // Closing is always cancelled here; the window only hides later if the user confirms
        // leaving.
        e.Cancel = true;
        if (!_confirmingClose)
        {
            _ = HideAfterConfirmAsync();
        }
    }

    private async Task HideAfterConfirmAsync()
    {
        _confirmingClose = true;
        try
        {
            if (await _viewModel.ConfirmLeaveAsync())
            {
                Hide();
            }
        }
        finally
        {
            _confirmingClose = false;
        }
    }

    private void OnFocusRequested(string field)
    {
        // The focus change is queued on the dispatcher instead of done inline. Unknown field names
        // do nothing.
        Dispatcher.BeginInvoke(() =>
        {
            switch (field)
            {
                case "Search":
                    SearchBox.Focus();
                    SearchBox.SelectAll();
                    break;
                case "Title":
                    TitleBox.Focus();
                    // Puts the caret at the end of the title instead of selecting it.
                    TitleBox.CaretIndex = TitleBox.Text.Length;
                    break;
                case "Body":
                    BodyBox.Focus();
                    break;
            }
        });
    }

    private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Down && SnippetList.Items.Count > 0)
        {
            // Down from the search box selects the first item if none is selected (-1 becomes 0)
            // and focuses its container. If that container has not been generated, focus stays put
            // but the key is still consumed.
            SnippetList.SelectedIndex = Math.Max(SnippetList.SelectedIndex, 0);
            (SnippetList.ItemContainerGenerator.ContainerFromIndex(SnippetList.SelectedIndex)
                as System.Windows.Controls.ListBoxItem)?.Focus();
            e.Handled = true;
        }
    }

    private void TagInputBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                // Enter adds the typed text as a tag and closes the suggestion drop-down;
                // Backspace only removes the last tag when the box is empty.
                _viewModel.AddTagCommand.Execute(TagInputBox.Text);
                TagInputBox.IsDropDownOpen = false;
                e.Handled = true;
                break;
            case Key.Back when string.IsNullOrEmpty(TagInputBox.Text):
                _viewModel.RemoveLastTag();
                e.Handled = true;
                break;
        }
    }

    private void TagInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // A typed comma acts as a separator: the text before it becomes a tag, and the comma
        // itself is never inserted.
        if (e.Text == ",")
        {
            _viewModel.AddTagCommand.Execute(TagInputBox.Text);
            e.Handled = true;
        }
    }
}
