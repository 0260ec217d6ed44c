/*
 * Turns raw tag input into a canonical form: trims, drops leading '#', replaces whitespace runs
 * with '-', and lower-cases. NormalizeAll applies this to a list, skips inputs that come out
 * empty, and removes duplicates.
 */
using System.Text.RegularExpressions;

namespace Cliply.Core.Parsing;

public static partial class TagNameNormalizer
{
    public static string? Normalize(string? raw)
    {
        if (raw is null) return null;
        // For example, "  ##My  Tag " becomes "my-tag". All leading '#' characters are stripped,
        // and a lone "#" returns null.
        var trimmed = raw.Trim().TrimStart('#').Trim();
        if (trimmed.Length == 0) return null;
        return WhitespaceRegex().Replace(trimmed, "-").ToLowerInvariant();
    }

    public static IReadOnlyList<string> NormalizeAll(IEnumerable<string> raws) =>
        raws.Select(Normalize).OfType<string>().Distinct(StringComparer.Ordinal).ToList();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();
}
