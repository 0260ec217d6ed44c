/*
 * Runs the tray application's startup and shutdown. A single-instance guard either hands a second
 * launch to the running copy and exits, or lets startup continue. Startup sets up file logging and
 * exception handlers, then builds and starts the host. It loads settings, prepares the database
 * and wires the tray icon, the hotkey and the quick-search popup. The static IsShuttingDown flag
 * is shared with the windows: their close handlers cancel closing unless it is set, so every real
 * exit path sets it first.
 */
using System.Windows;
using Cliply.App.Interop;
using Cliply.App.Services;
using Cliply.App.ViewModels;
using Cliply.App.Views;
using Cliply.Core;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cliply.App;

public partial class App : Application
{
    private IHost? _host;
    private SingleInstanceGuard? _singleInstance;
    private FileLoggerProvider? _fileLogger;
    private ILogger? _appLogger;
    /// <summary>
    /// Set while the error box is open, so an exception raised during that time does not open
    /// another box on top of it.
    /// </summary>
    private bool _showingError;

    /// <summary>종료 경로 시작 이후에는 창 숨김 억제를 꺼 실제로 닫히게 한다.</summary>
    public static bool IsShuttingDown { get; private set; }

    /// <summary>앱을 완전히 종료한다.</summary>
    public static void Quit()
    {
        // The flag is set before Shutdown so that window closing handlers, which otherwise cancel
        // and hide, let the windows really close.
        IsShuttingDown = true;
        Current.Shutdown();
    }

    /// <summary>
    /// An exception thrown after the first await is rethrown on the dispatcher, so it reaches the
    /// DispatcherUnhandledException handler registered below.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        _singleInstance = new SingleInstanceGuard();
        if (!_singleInstance.IsFirstInstance)
        {
            // A later launch only signals the running copy, whose listener then shows the
            // quick-search popup. The flag is set so this process exits without any
            // hide-instead-of-close logic.
            _singleInstance.SignalFirstInstance();
            IsShuttingDown = true;
            Shutdown();
            return;
        }

        // The file logger is created before the host, so the exception handlers and startup
        // failures can log before dependency injection exists. The same provider instance is then
        // added to the host's logging.
        _fileLogger = new FileLoggerProvider(AppConstants.LogDirectory, 7);
        _appLogger = _fileLogger.CreateLogger("App");
        RegisterExceptionHandlers();

        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = e.Args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // Only debug output and the file logger stay, and categories starting with "Microsoft" log
        // warnings and above only.
        builder.Logging.ClearProviders();
        builder.Logging.AddDebug();
        builder.Logging.AddProvider(_fileLogger);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        ConfigureServices(builder.Services);

        _host = builder.Build();
        _host.Start();

        var services = _host.Services;

        // Settings are loaded and the language applied before the database step, so even the
        // database failure message is localized.
        var settings = await services.GetRequiredService<ISettingsService>().LoadAsync();
        SettingsApplier.ApplyLanguage(settings);

        try
        {
            Directory.CreateDirectory(AppConstants.DataDirectory);
            await services.GetRequiredService<DatabaseInitializer>().InitializeAsync();
        }
        catch (Exception ex)
        {
            _appLogger.LogCritical(ex, "데이터베이스 준비 실패");
            MessageBox.Show(Localizer.F("App.DatabaseFailed", AppConstants.DatabasePath, ex.Message),
                "Cliply", MessageBoxButton.OK, MessageBoxImage.Error);
            // Quit rather than Shutdown, so IsShuttingDown is set and no window blocks the exit.
            Quit();
            return;
        }

        var applier = services.GetRequiredService<SettingsApplier>();
        applier.ApplyAppearance(settings);

        var tray = services.GetRequiredService<TrayIconService>();
        tray.Show();

        var windows = services.GetRequiredService<WindowService>();
        // The popup is prewarmed before the hotkey is subscribed, so the first toggle finds a
        // window that already has a handle and has painted once.
        await services.GetRequiredService<QuickSearchWindow>().PrewarmAsync();
        services.GetRequiredService<HotkeyManager>().Pressed += windows.ToggleQuickSearch;

        var gesture = HotkeyGesture.ParseOrDefault(settings.Hotkey);
        // A failed hotkey registration does not stop the app; the user is only told through a tray
        // notification.
        if (!applier.ApplyHotkey(gesture))
        {
            tray.Notify("Cliply", Localizer.F("App.HotkeyFailed", gesture));
        }

        if (settings.RunAtStartup)
        {
            applier.ApplyStartup(settings);
        }

        // BeginInvoke moves the signal callback onto the UI thread before the popup is touched.
        _singleInstance.ListenForSignals(() =>
            Dispatcher.BeginInvoke(windows.ShowQuickSearch));

        // These flags are checked after all wiring is done, and both may be given at once.
        if (e.Args.Contains("--manager"))
        {
            windows.ShowManager();
        }

        if (e.Args.Contains("--settings"))
        {
            windows.ShowSettings();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        IsShuttingDown = true;

        if (_host is not null)
        {
            // The hotkey and tray are disposed explicitly before the host is stopped. The stop is
            // waited for synchronously with a two-second limit, because OnExit cannot be awaited.
            _host.Services.GetService<HotkeyManager>()?.Dispose();
            _host.Services.GetService<TrayIconService>()?.Dispose();
            _host.StopAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
            _host.Dispose();
        }

        // This also runs for a second instance that exited early, where _host is still null.
        _singleInstance?.Dispose();
        base.OnExit(e);
    }

    private void RegisterExceptionHandlers()
    {
        DispatcherUnhandledException += (_, args) =>
        {
            _appLogger?.LogError(args.Exception, "처리되지 않은 예외 (UI 스레드)");
            // Handled keeps the application running after a UI-thread exception; the error is
            // logged and shown, not rethrown.
            args.Handled = true;
            ShowUnexpectedError(args.Exception);
        };
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // This handler cannot prevent termination and only logs whether the runtime is
            // terminating.
            _appLogger?.LogCritical(args.ExceptionObject as Exception, "처리되지 않은 예외 (종료={Terminating})", args.IsTerminating);
        };
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            _appLogger?.LogError(args.Exception, "관찰되지 않은 작업 예외");
            // Marking the exception observed keeps it from being escalated after it is logged.
            args.SetObserved();
        };
    }

    private void ShowUnexpectedError(Exception exception)
    {
        // MessageBox pumps messages, so another dispatcher exception can arrive while it is open;
        // this check drops that nested report.
        if (_showingError)
        {
            return;
        }

        _showingError = true;
        try
        {
            // The current log file path is added so the user can find the details; it is null if
            // no file logger exists.
            MessageBox.Show(Localizer.F("App.UnexpectedError", exception.Message, _fileLogger?.CurrentFilePath),
                "Cliply", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            _showingError = false;
        }
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddCliplyData(AppConstants.DatabasePath, AppConstants.BackupDirectory);

        // A factory is used because the service needs the settings path alongside its logger.
        services.AddSingleton<ISettingsService>(provider =>
            new SettingsService(AppConstants.SettingsPath, provider.GetRequiredService<ILogger<SettingsService>>()));
        services.AddSingleton<ThemeService>();
        services.AddSingleton<StartupRegistration>();
        services.AddSingleton<SettingsApplier>();
        services.AddSingleton<IClipboardService, ClipboardService>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<SnippetCopyService>();
        services.AddSingleton<WindowService>();
        services.AddSingleton<HotkeyManager>();

        services.AddSingleton<QuickSearchViewModel>();
        services.AddSingleton<QuickSearchWindow>();

        services.AddSingleton<ManagerViewModel>();
        services.AddSingleton<ManagerWindow>();

        // The settings view model and window are transient, so each resolution builds a fresh
        // window. Every other registration is a singleton, so the manager and quick-search windows
        // are reused and hidden rather than recreated.
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<SettingsWindow>();

        services.AddSingleton<TrayIconViewModel>();
        services.AddSingleton<TrayIconService>();
    }
}
