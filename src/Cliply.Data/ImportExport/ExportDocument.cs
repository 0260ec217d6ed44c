namespace Cliply.Data.ImportExport;

/// <summary>내보내기 파일의 최상위 구조. <c>App</c>과 <c>Version</c>으로 Cliply 파일인지 판별합니다.</summary>
public sealed class ExportDocument
{
    public string? App { get; set; }

    public int Version { get; set; }

    public DateTime ExportedAt { get; set; }

    public List<ExportSnippet>? Snippets { get; set; }

    /// <summary>전역 변수가 없으면 생략됩니다.</summary>
    public List<ExportGlobalVariable>? GlobalVariables { get; set; }
}

/// <summary>내보내기 파일의 스니펫 한 개. 손으로 고친 파일은 값이 빠져 있을 수 있습니다.</summary>
public sealed class ExportSnippet
{
    public Guid Id { get; set; }

    public string? Title { get; set; }

    public string? Body { get; set; }

    public string? Description { get; set; }

    public string? Language { get; set; }

    public List<string>? Tags { get; set; }

    public bool IsPinned { get; set; }

    public int UseCount { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? UpdatedAt { get; set; }
}

/// <summary>내보내기 파일의 전역 변수 한 개.</summary>
public sealed class ExportGlobalVariable
{
    public string? Name { get; set; }

    public string? Value { get; set; }

    public DateTime? UpdatedAt { get; set; }
}
