namespace Cliply.Core.Localization;

/// <summary>Which language the app shows. This is what actually renders, unlike <c>LanguageMode</c>.</summary>
public enum AppLanguage
{
    /// <summary>Korean (default).</summary>
    Korean = 0,

    /// <summary>English.</summary>
    English = 1
}
