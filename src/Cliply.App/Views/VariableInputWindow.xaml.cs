/*
 * Code-behind for a dialog that collects variable values. It is centred on the cursor's monitor,
 * brought to the front, and the first field is focused. Enter steps through the fields and copies
 * after the last one, Ctrl+Enter copies, and Escape cancels. The view model's close result becomes
 * DialogResult, which ends the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cliply.App.Interop;
using Cliply.App.ViewModels;

namespace Cliply.App.Views;

public partial class VariableInputWindow : Window
{
    private const double ShadowMargin = 16;

    private readonly VariableInputViewModel _viewModel;

    public VariableInputWindow(VariableInputViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        _viewModel.CloseRequested += result => DialogResult = result;
        PreviewKeyDown += OnWindowPreviewKeyDown;
        SourceInitialized += (_, _) => PositionOnCursorMonitor();
        Loaded += (_, _) =>
        {
            Activate();
            ForegroundWindowHelper.BringToFront(this);
            FocusField(0);
        };
    }

    private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            _viewModel.CancelCommand.Execute(null);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
        {
            _viewModel.CopyCommand.Execute(null);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Enter advances to the next field; past the last one it copies.
    /// </summary>
    private void Field_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None)
            return;

        e.Handled = true;
        var index = _viewModel.Fields.IndexOf((VariableFieldViewModel)((FrameworkElement)sender).DataContext);
        // With three fields, Enter in field 0 focuses field 1, and Enter in field 2 (2 >= 3 - 1)
        // copies.
        if (index >= _viewModel.Fields.Count - 1)
            _viewModel.CopyCommand.Execute(null);
        else
            FocusField(index + 1);
    }

    private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => ((TextBox)sender).SelectAll();

    private void FocusField(int index)
    {
        // If no container has been generated for this index, focus is left unchanged.
        if (FieldList.ItemContainerGenerator.ContainerFromIndex(index) is not FrameworkElement container)
            return;

        // Applying the template builds the container's visual tree, so its TextBox can be found
        // before it is rendered.
        container.ApplyTemplate();
        if (FindChild<TextBox>(container) is { } box)
        {
            box.Focus();
            Keyboard.Focus(box);
        }
    }

    /// <summary>
    /// Depth-first search that checks each child before descending into it, returning the first
    /// match in child order or null.
    /// </summary>
    private static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
                return found;
            if (FindChild<T>(child) is { } nested)
                return nested;
        }

        return null;
    }

    private void PositionOnCursorMonitor()
    {
        var dpiScale = VisualTreeHelper.GetDpi(this).DpiScaleX;
        var (_, workArea) = ForegroundWindowHelper.GetCursorMonitor(dpiScale);
        // Centred horizontally: a work area at left 0 and width 1920 with a Width of 600 gives
        // Left 660.
        Left = workArea.Left + (workArea.Width - Width) / 2;
        // A work area at top 0 and height 1000 gives Top 1000 × 0.25 − 16 = 234.
        Top = workArea.Top + workArea.Height * 0.25 - ShadowMargin;
    }
}
