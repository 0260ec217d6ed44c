/*
 * Code-behind for the hotkey-driven quick-search popup. It remembers which window was in the
 * foreground, places itself on the monitor under the cursor, focuses the query box and sends
 * navigation and command keys to the view model. It hides when it loses activation or when the
 * view model asks. It can hand focus back to the remembered window. PrewarmAsync is meant to run
 * once before the first show, and the _prewarming flag stops the deactivation handler from hiding
 * the window during that off-screen flash.
 */
using System.Windows;
using System.Windows.Input;
using Cliply.App.Interop;
using Cliply.App.ViewModels;

namespace Cliply.App.Views;

/// <summary>
/// 빠른 검색 팝업.
/// </summary>
public partial class QuickSearchWindow : Window
{
    // 창은 콘텐츠보다 투명 그림자 여백만큼 크다.
    // 콘텐츠를 화면 상단 25%에 두려면 창 좌표를 이만큼 보정해야 한다.
    private const double ShadowMargin = 16;

    private readonly QuickSearchViewModel _viewModel;
    /// <summary>
    /// The window that had the foreground before the popup opened, used whenever focus is restored.
    /// </summary>
    private nint _previousForeground;
    /// <summary>
    /// Hide can deactivate the window, which raises Deactivated and calls HidePopup again; this
    /// flag turns that nested call into a no-op.
    /// </summary>
    private bool _hiding;
    private bool _prewarming;

    public QuickSearchWindow(QuickSearchViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;

        _viewModel.CloseRequested += HidePopup;
        _viewModel.RestoreFocusRequested += () => ForegroundWindowHelper.Restore(_previousForeground);
        _viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(QuickSearchViewModel.SelectedResult) && _viewModel.SelectedResult is { } selected)
            {
                // Keeps a result visible when keyboard navigation moves the selection past the
                // visible rows.
                ResultList.ScrollIntoView(selected);
            }
        };

        Deactivated += (_, _) =>
        {
            if (!_prewarming)
            {
                // Losing activation means another window already has focus, so focus is not
                // restored.
                HidePopup(restoreFocus: false);
            }
        };
    }

    /// <summary>첫 표시 전에 창을 화면 밖에서 한 번 띄웠다 숨겨 WPF 첫 페인트와 데이터 준비를 시작 시점으로 옮긴다.</summary>
    public async Task PrewarmAsync()
    {
        // Creating the handle without showing gives ShowPopupAsync a real handle to compare
        // against the foreground window.
        _ = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
        await _viewModel.PrepareAsync();

        _prewarming = true;
        ShowActivated = false;
        // The window is moved far off-screen and not activated, so the prewarm show neither
        // appears nor steals focus.
        Left = -32000;
        Top = -32000;
        try
        {
            Show();
            // Waiting until ContextIdle lets layout and rendering run before the window is hidden
            // again.
            await Dispatcher.InvokeAsync(static () => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            Hide();
        }
        finally
        {
            // Left and Top are not restored here, because PositionOnCursorMonitor sets them on
            // every show.
            ShowActivated = true;
            _prewarming = false;
        }
    }

    /// <summary>이미 열려 있으면 닫고, 아니면 연다 (전역 핫키 동작).</summary>
    public async Task ToggleAsync()
    {
        if (IsVisible)
        {
            HidePopup(restoreFocus: true);
        }
        else
        {
            await ShowPopupAsync();
        }
    }

    public async Task ShowPopupAsync()
    {
        var foreground = ForegroundWindowHelper.GetForeground();
        // If the popup itself is in the foreground, the earlier value is kept, so restoring never
        // targets the popup.
        if (foreground != new System.Windows.Interop.WindowInteropHelper(this).Handle)
        {
            _previousForeground = foreground;
        }

        // Data is prepared before Show, so the popup appears with results already filled in.
        await _viewModel.PrepareAsync();

        PositionOnCursorMonitor();
        Show();
        Activate();
        // WPF Activate는 Windows의 포그라운드 잠금에 막혀 이전 창에 남는 경우가 있다.
        ForegroundWindowHelper.BringToFront(this);
        QueryBox.Focus();
        QueryBox.SelectAll();
    }

    public void HidePopup(bool restoreFocus)
    {
        if (_hiding || !IsVisible)
        {
            return;
        }

        _hiding = true;
        try
        {
            Hide();
            if (restoreFocus)
            {
                ForegroundWindowHelper.Restore(_previousForeground);
            }
        }
        finally
        {
            _hiding = false;
        }
    }

    private void PositionOnCursorMonitor()
    {
        var dpiScale = System.Windows.Media.VisualTreeHelper.GetDpi(this).DpiScaleX;
        var (monitor, work) = ForegroundWindowHelper.GetCursorMonitor(dpiScale);

        // 가로는 모니터 중앙, 세로는 상단 25% 지점에 두되 그림자 여백만큼 보정해
        // 콘텐츠가 정확히 그 자리에 오게 한다.
        var left = monitor.Left + (monitor.Width - Width) / 2;
        // For a monitor at 0,0 of 1920 by 1080 and a Width of 640, left is (1920 - 640) / 2 = 640
        // and top is 1080 × 0.25 - 16 = 254.
        var top = monitor.Top + monitor.Height * 0.25 - ShadowMargin;

        // 창이 모니터 밖으로 밀리지 않도록 작업 영역 안으로 한 번 더 제한한다.
        Left = Math.Clamp(left, work.Left, Math.Max(work.Left, work.Right - Width));
        Top = Math.Clamp(top, work.Top, Math.Max(work.Top, work.Bottom - 200));
    }

    private void QueryBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only Control alone counts, so Ctrl+Shift+E, for example, matches none of the Control
        // cases.
        var control = Keyboard.Modifiers == ModifierKeys.Control;
        switch (e.Key)
        {
            case Key.Down:
                _viewModel.MoveSelection(1);
                break;
            case Key.Up:
                _viewModel.MoveSelection(-1);
                break;
            case Key.Enter:
                _viewModel.CopyCommand.Execute(null);
                break;
            case Key.Escape:
                _viewModel.EscapeCommand.Execute(null);
                break;
            case Key.E when control:
                _viewModel.EditCommand.Execute(null);
                break;
            case Key.N when control:
                _viewModel.NewCommand.Execute(null);
                break;
            case Key.P when control:
                _viewModel.TogglePinCommand.Execute(null);
                break;
            default:
                // Unlisted keys return without setting Handled, so typing still reaches the query
                // box.
                return;
        }

        e.Handled = true;
    }

    private void ResultList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (ResultList.ContainerFromElement((DependencyObject)e.OriginalSource) is not System.Windows.Controls.ListBoxItem container
            || container.DataContext is not SnippetListItemViewModel item)
        {
            return;
        }

        e.Handled = true;
        // A click selects the result but puts focus back in the query box so typing can continue.
        // The second press of a double click also copies.
        _viewModel.SelectedResult = item;
        QueryBox.Focus();
        if (e.ClickCount == 2)
        {
            _viewModel.CopyCommand.Execute(null);
        }
    }
}
