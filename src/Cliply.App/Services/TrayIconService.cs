/*
 * Shows the tray icon defined as the TrayIcon application resource, bound to its view model, and
 * posts balloon notifications through it. Show is idempotent, and Notify does nothing before Show
 * or after Dispose.
 */
using System.Windows;
using Cliply.App.ViewModels;
using H.NotifyIcon;

namespace Cliply.App.Services;

/// <summary>트레이 아이콘을 표시하고 알림을 띄웁니다.</summary>
public sealed class TrayIconService : IDisposable
{
    private readonly TrayIconViewModel _viewModel;
    private TaskbarIcon? _icon;

    public TrayIconService(TrayIconViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    public void Show()
    {
        if (_icon is not null)
        {
            return;
        }

        _icon = (TaskbarIcon)Application.Current.FindResource("TrayIcon");
        _icon.DataContext = _viewModel;
        _icon.ForceCreate(false);
    }

    public void Notify(string title, string message)
    {
        _icon?.ShowNotification(title, message);
    }

    public void Dispose()
    {
        _icon?.Dispose();
        _icon = null;
    }
}
