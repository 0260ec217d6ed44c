using System.Globalization;

namespace Cliply.Core.Localization;

/// <summary>
/// 화면에 보이는 문자열의 런타임 전역 언어 관리.
/// 전환 시 새 언어로 갱신하는 건 <see cref="LanguageChanged"/>를 구독한 쪽뿐이다.
/// </summary>
public static class Localizer
{
    /// <summary>
    /// Korean until SetLanguage is called.
    /// </summary>
    public static AppLanguage Current { get; private set; } = AppLanguage.Korean;

    public static event Action? LanguageChanged;

    public static void SetLanguage(AppLanguage language)
    {
        // Setting the same language raises no event.
        if (Current == language) return;
        Current = language;
        LanguageChanged?.Invoke();
    }

    /// <summary>문화권에서 언어를 고른다. 한국어가 아니면 영어.</summary>
    public static AppLanguage FromCulture(CultureInfo culture) =>
        culture.TwoLetterISOLanguageName == "ko" ? AppLanguage.Korean : AppLanguage.English;

    /// <summary>
    /// An unknown key returns the key itself instead of throwing.
    /// </summary>
    public static string T(string key) => Texts.Table.TryGetValue(key, out var pair)
        ? (Current == AppLanguage.English ? pair.English : pair.Korean)
        : key;

    /// <summary>
    /// Numbers and dates use the current culture, not the language in Current.
    /// </summary>
    public static string F(string key, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, T(key), args);
}
