using Cliply.Core.Models;

namespace Cliply.Core.Parsing;

/// <summary>검색창 입력을 나눈 결과 — 단어·구문은 본문 검색, 언어·태그는 필터.</summary>
public sealed record SearchQuery(
    IReadOnlyList<string> Terms,
    IReadOnlyList<string> Phrases,
    IReadOnlyList<string> Languages,
    IReadOnlyList<string> Tags)
{
    /// <summary>단어나 구문이 하나라도 있으면 본문 검색이 필요하다.</summary>
    public bool HasText => Terms.Count > 0 || Phrases.Count > 0;
}

/// <summary>
/// 검색 문법: <c>#태그</c>, <c>@언어</c>, <c>"구문"</c>(닫는 따옴표가 없으면 끝까지), 나머지는 단어.
/// </summary>
public static class SearchQueryParser
{
    public static SearchQuery Parse(string? text)
    {
        var terms = new List<string>();
        var phrases = new List<string>();
        var languages = new List<string>();
        var tags = new List<string>();
        var input = text ?? string.Empty;

        var i = 0;
        while (i < input.Length)
        {
            if (char.IsWhiteSpace(input[i]))
            {
                i++;
                continue;
            }

            if (input[i] == '"')
            {
                var close = input.IndexOf('"', i + 1);
                var end = close < 0 ? input.Length : close;
                var phrase = input[(i + 1)..end].Trim();
                if (phrase.Length > 0) phrases.Add(phrase);
                i = end + 1;
                continue;
            }

            var start = i;
            while (i < input.Length && !char.IsWhiteSpace(input[i])) i++;
            var token = input[start..i];

            // 태그·언어는 저장된 값과 같은 규칙으로 정규화한다. 맨 '#'·'@'만 있으면 버린다.
            if (token[0] == '#')
            {
                if (TagNameNormalizer.Normalize(token) is { } tag) tags.Add(tag);
            }
            else if (token[0] == '@')
            {
                if (token.Length > 1) languages.Add(SnippetLanguages.Normalize(token[1..]));
            }
            else
            {
                terms.Add(token);
            }
        }

        return new SearchQuery(terms, phrases, languages, tags);
    }
}
