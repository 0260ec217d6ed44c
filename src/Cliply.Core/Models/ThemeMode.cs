namespace Cliply.Core.Models;

/// <summary>Which colour theme the UI uses.</summary>
public enum ThemeMode
{
    /// <summary>Follow the Windows light/dark setting.</summary>
    System = 0,

    /// <summary>Light theme.</summary>
    Light = 1,

    /// <summary>Dark theme.</summary>
    Dark = 2
}

/// <summary>Which language the UI uses.</summary>
public enum LanguageMode
{
    /// <summary>Follow the Windows display language.</summary>
    System = 0,

    /// <summary>Korean.</summary>
    Korean = 1,

    /// <summary>English.</summary>
    English = 2
}
