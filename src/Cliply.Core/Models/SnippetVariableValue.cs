namespace Cliply.Core.Models;

/// <summary>
/// 스니펫 본문의 <c>{{변수}}</c>에 마지막으로 입력한 값. 스니펫별로 따로 기억한다.
/// </summary>
public class SnippetVariableValue
{
    public const int NameMaxLength = 100;

    /// <summary>
    /// SnippetId ties this value to one snippet, and Name to one placeholder in it.
    /// </summary>
    public Guid SnippetId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LastValue { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
}
