/*
 * Opens and focuses the app's windows, resolved from DI, on behalf of view models. Each async void
 * entry point runs its work through RunAsync, which logs any exception and shows it in an error
 * dialog instead of letting it escape the async void method. ShowSettings has its own try/catch.
 */
using System.Windows;
using Cliply.App.ViewModels;
using Cliply.App.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Cliply.App.Services;

/// <summary>
/// 여러 ViewModel이 창을 여는 진입점입니다. 창을 여는 코드가 ViewModel마다 흩어지지 않도록 한 곳에 둡니다.
/// </summary>
public sealed class WindowService
{
    private readonly IServiceProvider _services;
    private readonly ILogger<WindowService> _logger;

    public WindowService(IServiceProvider services, ILogger<WindowService> logger)
    {
        _services = services;
        _logger = logger;
    }

    public async void ShowManager()
    {
        await RunAsync(async () =>
        {
            Activate(_services.GetRequiredService<ManagerWindow>());
            await _services.GetRequiredService<ManagerViewModel>().RefreshAsync();
        });
    }

    public async void EditInManager(Guid snippetId)
    {
        await RunAsync(async () =>
        {
            Activate(_services.GetRequiredService<ManagerWindow>());
            await _services.GetRequiredService<ManagerViewModel>().EditAsync(snippetId);
        });
    }

    public async void CreateInManager(string? title)
    {
        await RunAsync(async () =>
        {
            // CreateInManager refreshes the list before creating. EditInManager, by contrast, goes
            // straight to the snippet.
            Activate(_services.GetRequiredService<ManagerWindow>());
            var manager = _services.GetRequiredService<ManagerViewModel>();
            await manager.RefreshAsync();
            await manager.CreateNewAsync(title);
        });
    }

    public async void ToggleQuickSearch()
    {
        await RunAsync(() => _services.GetRequiredService<QuickSearchWindow>().ToggleAsync());
    }

    /// <summary><see cref="ToggleQuickSearch"/>와 달리 열려 있으면 그대로 두어 명령 팔레트 진입 시 깜빡이지 않게 합니다.</summary>
    public async void ShowQuickSearch()
    {
        await RunAsync(async () =>
        {
            var search = _services.GetRequiredService<QuickSearchWindow>();
            // Opening is skipped when the window is already visible, so calling this repeatedly
            // never hides it.
            if (!search.IsVisible)
            {
                await search.ShowPopupAsync();
            }
        });
    }

    public void ShowSettings()
    {
        // An already open SettingsWindow is reused and brought forward rather than asking DI for
        // one.
        var open = Application.Current.Windows.OfType<SettingsWindow>().FirstOrDefault();
        if (open is not null)
        {
            Activate(open);
            return;
        }

        try
        {
            Activate(_services.GetRequiredService<SettingsWindow>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "설정 창을 열지 못했습니다.");
        }
    }

    public static void Activate(Window window)
    {
        // A minimized window is restored first so that Show and Activate leave it on screen.
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Show();
        window.Activate();
    }

    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "창을 여는 중 오류");
            // The dialog text comes from the App.WindowFailed resource, formatted with the
            // exception message.
            _services.GetRequiredService<IDialogService>().ShowError(Cliply.Core.Localization.Localizer.F("App.WindowFailed", ex.Message));
        }
    }
}
