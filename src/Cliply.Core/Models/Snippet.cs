using Cliply.Core.Localization;

namespace Cliply.Core.Models;

/// <summary>스니펫. 본문은 평문이며 {{변수}} 문법을 포함할 수 있다.</summary>
public class Snippet
{
    /// <summary>
    /// Checked against the trimmed title, so surrounding spaces don't count.
    /// </summary>
    public const int TitleMaxLength = 200;

    public Guid Id { get; set; }

    public string Title { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    public string? Description { get; set; }
    public bool IsPinned { get; set; }
    public int UseCount { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }

    /// <summary>본문 구문 강조·표시에 쓰는 언어.</summary>
    public string Language { get; set; } = SnippetLanguages.Default;

    public List<Tag> Tags { get; set; } = [];
}

/// <summary>본문 언어 식별자. 자유 입력 태그가 아닌 고정 목록이다.</summary>
public static class SnippetLanguages
{
    /// <summary>
    /// Default is also in Known.
    /// </summary>
    public const string Default = "text";

    /// <summary>강조 대상으로 고정한 식별자 목록.</summary>
    public static IReadOnlyList<string> Known { get; } =
        ["powershell", "cmd", "bash", "docker", "sql", "git", Default];

    /// <summary>비어 있으면 기본값, 아니면 소문자 정규화(미지의 값도 그대로 보존).</summary>
    public static string Normalize(string? language)
    {
        // Blank or null gives "text". Other values are kept, e.g. " SQL " becomes "sql" and "Rust"
        // becomes "rust".
        var normalized = language?.Trim().ToLowerInvariant();
        return string.IsNullOrEmpty(normalized) ? Default : normalized;
    }
}

/// <summary>스니펫 저장 전 검증.</summary>
public static class SnippetValidator
{
    /// <summary>문제가 있는 필드명 → 사람이 볼 메시지. 비어 있으면 유효.</summary>
    public static IReadOnlyDictionary<string, string> Validate(Snippet snippet)
    {
        // Keys are property names so callers can attach each message to its field.
        var errors = new Dictionary<string, string>();
        // A whitespace-only title counts as missing.
        if (string.IsNullOrWhiteSpace(snippet.Title))
            errors[nameof(Snippet.Title)] = Localizer.T("Validation.TitleRequired");
        else if (snippet.Title.Trim().Length > Snippet.TitleMaxLength)
            errors[nameof(Snippet.Title)] = Localizer.F("Validation.TitleTooLong", Snippet.TitleMaxLength);

        // Body is checked only for being blank, with no length limit.
        if (string.IsNullOrWhiteSpace(snippet.Body))
            errors[nameof(Snippet.Body)] = Localizer.T("Validation.BodyRequired");
        return errors;
    }
}
