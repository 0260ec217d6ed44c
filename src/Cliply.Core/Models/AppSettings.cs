namespace Cliply.Core.Models;

/// <summary>앱 설정.</summary>
public sealed record AppSettings
{
    public const string DefaultHotkey = "Ctrl+Shift+Space";
    public const string DefaultBodyFont = "Consolas";

    /// <summary>
    /// These initializers are the defaults for a fresh settings object. RunAtStartup starts off and
    /// the copied indicator on.
    /// </summary>
    public string Hotkey { get; init; } = DefaultHotkey;
    public bool RunAtStartup { get; init; }
    public bool ShowCopiedIndicator { get; init; } = true;
    public ThemeMode Theme { get; init; } = ThemeMode.System;
    public LanguageMode Language { get; init; } = LanguageMode.System;
    /// <summary>본문 미리보기·편집 영역에 쓰는 글꼴.</summary>
    public string BodyFont { get; init; } = DefaultBodyFont;

    /// <summary>첫 실행 또는 설정 파일을 읽지 못했을 때 쓰는 기본 설정.</summary>
    public static AppSettings CreateDefault() => new();
}
