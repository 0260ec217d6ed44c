using Cliply.Core.Localization;
using Cliply.Core.Models;

namespace Cliply.App.ViewModels;

/// <summary>빠른검색 / 관리 창 목록의 한 행.</summary>
public sealed class SnippetListItemViewModel
{
    public SnippetListItemViewModel(Snippet snippet)
    {
        Snippet = snippet;
        // Ordinal sorting gives the same tag order on every culture.
        Tags = snippet.Tags.Select(t => t.Name).Order(StringComparer.Ordinal).ToList();
        // Trimming '\r' handles CRLF bodies, and a body of only blank lines yields an empty
        // string.
        FirstLine = snippet.Body.Split('\n')
            .Select(line => line.TrimEnd('\r').Trim())
            .FirstOrDefault(line => line.Length > 0) ?? string.Empty;
        Preview = BuildPreview(snippet.Body, maxLines: 8);
    }

    public Snippet Snippet { get; }

    public Guid Id => Snippet.Id;

    public string Title => Snippet.Title;

    public string Language => Snippet.Language;

    public bool IsPinned => Snippet.IsPinned;

    public int UseCount => Snippet.UseCount;

    /// <summary>"사용 N회". 아직 쓰지 않은 스니펫은 빈 문자열 — 카드에 0회를 박지 않는다.</summary>
    public string UseCountText =>
        Snippet.UseCount > 0 ? Localizer.F("Manager.UseCount", Snippet.UseCount) : string.Empty;

    public IReadOnlyList<string> Tags { get; }

    /// <summary>본문의 첫 비어 있지 않은 줄.</summary>
    public string FirstLine { get; }

    /// <summary>목록 미리보기. 긴 본문은 처음 8줄만 보여 준다.</summary>
    public string Preview { get; }

    private static string BuildPreview(string body, int maxLines)
    {
        // Normalising CRLF first keeps '\r' out of the joined lines. A 10-line body shows 8 lines
        // plus a "…" line.
        var lines = body.Replace("\r\n", "\n").Split('\n');
        return lines.Length <= maxLines
            ? string.Join(Environment.NewLine, lines)
            : string.Join(Environment.NewLine, lines.Take(maxLines)) + Environment.NewLine + "…";
    }
}
