/*
 * Tag entity whose Snippets list pairs with Snippet.Tags, making tags and snippets many-to-many.
 */
namespace Cliply.Core.Models;

public class Tag
{
    public const int NameMaxLength = 100;

    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public DateTime UpdatedAt { get; set; }

    public List<Snippet> Snippets { get; set; } = [];
}
