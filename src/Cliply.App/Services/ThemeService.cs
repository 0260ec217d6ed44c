/*
 * Chooses light or dark for the app and applies it in two steps: it swaps the first merged
 * resource dictionary and sets the DWM dark title bar on every open window. Apply records the mode
 * and, the first time System is chosen, starts listening for Windows preference changes. Later
 * changes re-run ApplyCore on the UI thread while the mode is still System. IsDark holds the last
 * result for ApplyTitleBar.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Cliply.App.Interop;
using Cliply.Core.Models;
using Microsoft.Win32;

namespace Cliply.App.Services;

/// <summary>
/// 앱 테마(Light/Dark/System)를 Resources/Themes의 병합 딕셔너리로 적용합니다.
/// </summary>
public sealed class ThemeService
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    private const int DwmwaUseImmersiveDarkMode = 20;
    private ThemeMode _mode;
    private bool _subscribed;

    public bool IsDark { get; private set; }

    public void Apply(ThemeMode mode)
    {
        _mode = mode;
        // Subscribes once and never unsubscribes. Switching away from System is handled by the
        // mode check in OnUserPreferenceChanged.
        if (mode == ThemeMode.System && !_subscribed)
        {
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            _subscribed = true;
        }

        ApplyCore();
    }

    /// <summary>본문 글꼴 적용 — 지정한 글꼴에 없는 글리프는 Malgun Gothic으로 보강합니다.</summary>
    public static void ApplyBodyFont(string fontName)
    {
        // The comma list is a WPF font fallback chain, for example "Consolas, Malgun Gothic".
        Application.Current.Resources["BodyFontFamily"] = new FontFamily(fontName + ", Malgun Gothic");
    }

    /// <summary>창 타이틀바를 테마에 맞게 조정합니다(DWM 다크 모드).</summary>
    public void ApplyTitleBar(Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == nint.Zero)
        {
            return;
        }

        var use = IsDark ? 1 : 0;
        NativeMethods.DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref use, sizeof(int));
    }

    /// <summary>설정 화면의 본문 글꼴 후보입니다. Consolas/D2Coding 중 설치된 것만 제공합니다.</summary>
    public static IReadOnlyList<string> AvailableBodyFonts()
    {
        var installed = Fonts.SystemFontFamilies
            .Select(f => f.Source)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return new[] { "Consolas", "D2Coding" }
            .Where(installed.Contains)
            .ToList();
    }

    private static bool SystemUsesDarkTheme()
    {
        using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
        // An AppsUseLightTheme value of 0 means dark. A missing key or value counts as light.
        return key?.GetValue("AppsUseLightTheme") is int value && value == 0;
    }

    private void ApplyCore()
    {
        var dark = _mode switch
        {
            ThemeMode.Light => false,
            ThemeMode.Dark => true,
            _ => SystemUsesDarkTheme()
        };
        IsDark = dark;

        var dictionaries = Application.Current.Resources.MergedDictionaries;
        var uri = new Uri(dark ? "Resources/Themes/Dark.xaml" : "Resources/Themes/Light.xaml", UriKind.Relative);
        // The theme dictionary must sit at index 0. If it already has the wanted Source, nothing
        // is reloaded and the title bars are not re-applied.
        if (dictionaries.Count > 0 && dictionaries[0].Source == uri)
        {
            return;
        }

        dictionaries[0] = new ResourceDictionary { Source = uri };

        foreach (Window window in Application.Current.Windows)
        {
            ApplyTitleBar(window);
        }
    }

    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        if (_mode != ThemeMode.System || e.Category != UserPreferenceCategory.General)
        {
            return;
        }

        // SystemEvents may raise this event off the UI thread, so the update is queued to the
        // dispatcher.
        Application.Current.Dispatcher.BeginInvoke(ApplyCore);
    }
}
