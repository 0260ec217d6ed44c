/*
 * Scans a body left to right and splits it into literal, user-variable and system-variable
 * segments. "\{{" is an escape for a literal "{{". A "{{" with no closing "}}", or with an invalid
 * name, is not an error; it simply stays as literal text.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Cliply.Core.Parsing;

public static partial class VariableParser
{
    private const string Open = "{{";
    private const string Close = "}}";
    private const string EscapedOpen = @"\{{";
    private const char SystemPrefix = '$';

    public static SnippetTemplate Parse(string text)
    {
        var segments = new List<TemplateSegment>();
        if (string.IsNullOrEmpty(text)) return new SnippetTemplate(segments);

        var literal = new StringBuilder();
        var i = 0;
        while (i < text.Length)
        {
            // The escape consumes all three characters, so the following "{{" is never tried as an
            // opening.
            if (string.CompareOrdinal(text, i, EscapedOpen, 0, EscapedOpen.Length) == 0)
            {
                literal.Append(Open);
                i += EscapedOpen.Length;
                continue;
            }

            // On failure only one '{' is kept and scanning resumes at the next character. So
            // "{{{a}}" becomes a literal "{" followed by variable a.
            if (string.CompareOrdinal(text, i, Open, 0, Open.Length) == 0
                && TryReadVariable(text, i, out var variable, out var next))
            {
                // Pending literal text is flushed first, so segments keep their original order.
                if (literal.Length > 0)
                {
                    segments.Add(new LiteralSegment(literal.ToString()));
                    literal.Clear();
                }
                segments.Add(variable!);
                i = next;
                continue;
            }

            literal.Append(text[i]);
            i++;
        }

        if (literal.Length > 0) segments.Add(new LiteralSegment(literal.ToString()));
        return new SnippetTemplate(segments);
    }

    public static bool IsValidName(string name) => NameRegex().IsMatch(name);

    private static bool TryReadVariable(string text, int start, out TemplateSegment? variable, out int next)
    {
        variable = null;
        next = start;

        // The first "}}" after the opening ends the variable, so content can never contain "}}".
        var close = text.IndexOf(Close, start + Open.Length, StringComparison.Ordinal);
        if (close < 0) return false;

        var content = text[(start + Open.Length)..close].Trim();
        var isSystem = content.Length > 0 && content[0] == SystemPrefix;
        // The '$' is checked after trimming, so "{{ $date }}" is a system variable.
        if (isSystem) content = content[1..];

        // The split is at the first colon only: "{{t:a:b}}" gives name t and default "a:b". For
        // system variables, the part after the colon becomes the Argument, as in {{$env:NAME}}.
        var colon = content.IndexOf(':');
        var name = (colon < 0 ? content : content[..colon]).Trim();
        if (!IsValidName(name)) return false;

        // "{{a:}}" gives an empty-string default, not null. SnippetTemplate will then not replace
        // it with a later default.
        var defaultValue = colon < 0 ? null : content[(colon + 1)..].Trim();
        next = close + Close.Length;
        // RawText keeps the exact "{{...}}" so an unresolved system value can be echoed as typed;
        // the name is lower-cased, as the resolver expects.
        variable = isSystem
            ? new SystemVariableSegment(name.ToLowerInvariant(), defaultValue, text[start..next])
            : new VariableSegment(name, defaultValue);
        return true;
    }

    /// <summary>
    /// Allows Hangul syllables and jamo, ASCII letters, digits, '_' and '-'. Spaces are not
    /// allowed, so "{{a b}}" stays literal.
    /// </summary>
    [GeneratedRegex(@"^[가-힣ㄱ-ㅎㅏ-ㅣA-Za-z0-9_\-]+$")]
    private static partial Regex NameRegex();
}
