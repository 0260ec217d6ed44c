/*
 * Holds the tray icon's tooltip and quick-search gesture text, and forwards the menu commands to
 * the window service or to quitting the app. UpdateHotkey refreshes both texts from the registered
 * gesture, falling back to plain "Cliply" and empty text when none is registered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cliply.App.Interop;
using Cliply.App.Services;

namespace Cliply.App.ViewModels;

/// <summary>트레이 아이콘의 상태/명령을 담는 뷰모델.</summary>
public partial class TrayIconViewModel : ObservableObject
{
    private readonly WindowService _windows;

    [ObservableProperty]
    private string _toolTipText;

    [ObservableProperty]
    private string _quickSearchGesture;

    public TrayIconViewModel(WindowService windows)
    {
        _windows = windows;
        _toolTipText = "Cliply";
        _quickSearchGesture = string.Empty;
    }

    /// <summary>등록된 단축키를 툴팁에 반영한다.</summary>
    public void UpdateHotkey(HotkeyGesture? gesture)
    {
        ToolTipText = gesture is { } g ? $"Cliply ({g})" : "Cliply";
        QuickSearchGesture = gesture?.ToString() ?? string.Empty;
    }

    [RelayCommand]
    private void OpenQuickSearch() => _windows.ShowQuickSearch();

    [RelayCommand]
    private void OpenManager() => _windows.ShowManager();

    [RelayCommand]
    private void OpenSettings() => _windows.ShowSettings();

    /// <summary>
    /// Static because it uses no instance state and quits through App.Quit directly.
    /// </summary>
    [RelayCommand]
    private static void Exit() => App.Quit();
}
