using System.Globalization;
using Cliply.App.Interop;
using Cliply.App.ViewModels;
using Cliply.Core.Localization;
using Cliply.Core.Models;

namespace Cliply.App.Services;

/// <summary>저장된 설정을 앱에 반영합니다 — 언어, 테마·글꼴, 단축키, 자동 실행.</summary>
public sealed class SettingsApplier(
    ThemeService theme,
    HotkeyManager hotkeys,
    StartupRegistration startup,
    QuickSearchViewModel quickSearch,
    TrayIconViewModel tray)
{
    /// <summary>화면 언어. System이면 Windows 표시 언어를 따릅니다.</summary>
    public static void ApplyLanguage(AppSettings settings) => Localizer.SetLanguage(settings.Language switch
    {
        LanguageMode.Korean => AppLanguage.Korean,
        LanguageMode.English => AppLanguage.English,
        _ => Localizer.FromCulture(CultureInfo.CurrentUICulture)
    });

    /// <summary>테마, 본문 글꼴, 언어, "복사됨" 표시.</summary>
    public void ApplyAppearance(AppSettings settings)
    {
        theme.Apply(settings.Theme);
        ThemeService.ApplyBodyFont(settings.BodyFont);
        ApplyLanguage(settings);
        quickSearch.ShowCopiedIndicator = settings.ShowCopiedIndicator;
    }

    /// <summary>전역 단축키를 등록하고 트레이에 지금 등록된 조합을 보여 줍니다. 실패하면 false.</summary>
    public bool ApplyHotkey(HotkeyGesture gesture)
    {
        var registered = hotkeys.Register(gesture);
        tray.UpdateHotkey(hotkeys.Current);
        return registered;
    }

    /// <summary>Windows 시작 시 자동 실행을 설정대로 켜거나 끕니다. 실패하면 false.</summary>
    public bool ApplyStartup(AppSettings settings) => startup.SetEnabled(settings.RunAtStartup);
}
