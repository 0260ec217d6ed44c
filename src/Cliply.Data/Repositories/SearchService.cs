using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Cliply.Data.Fts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;

namespace Cliply.Data.Repositories;

/// <summary>
/// Snippet-Suche über den FTS5-Index. Textbegriffe gehen als MATCH-Ausdruck an den Index; Begriffe, die für den
/// Trigramm-Index zu kurz sind, werden per LIKE als Teilstring in den FTS-Spalten gesucht. Sprachen und Tags
/// filtern zusätzlich.
/// </summary>
public sealed class SearchService(IDbContextFactory<CliplyDbContext> contextFactory) : ISearchService
{
    // Mindestlänge eines Begriffs für den Trigramm-Index; kürzere Begriffe werden per LIKE gesucht.
    public const int MinFtsTermLength = 3;

    // Gewichtung der Textrelevanz je FTS-Spalte.
    private const string Bm25 = "bm25(SnippetsFts, 0.0, 10.0, 1.0, 1.0, 5.0)";
    private static readonly string[] FtsColumns = ["Title", "Body", "Description", "Tags"];
    private bool? _usesTrigram;

    public async Task<IReadOnlyList<Snippet>> SearchAsync(string? queryText, int limit = ISearchService.DefaultLimit, CancellationToken cancellationToken = default)
    {
        var query = SearchQueryParser.Parse(queryText);
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Ob der Index trigram-tokenisiert ist, wird einmal abgefragt und danach zwischengespeichert, damit nicht
        // jede Suche den Katalog abfragt.
        // Only the first search on this instance queries the index type; later searches reuse the
        // cached flag.
        _usesTrigram ??= await FtsInitializer.UsesTrigramAsync(context, cancellationToken);

        var ids = await FindIdsAsync(context, query, limit, _usesTrigram.Value, cancellationToken);
        if (ids.Count == 0)
        {
            return [];
        }

        var snippets = await context.Snippets
            .AsNoTracking()
            .Include(s => s.Tags)
            .Where(s => ids.Contains(s.Id))
            .ToListAsync(cancellationToken);

        // Relevanzreihenfolge der FTS-Abfrage wiederherstellen.
        var rank = ids.Select((id, index) => (id, index)).ToDictionary(x => x.id, x => x.index);
        // Every loaded snippet came from ids, so the lookup always finds its rank.
        return snippets.OrderBy(s => rank[s.Id]).ToList();
    }

    /// <summary>
    /// Trefferliste in Relevanzfolge: Fixierte zuerst, bei Textsuche danach nach bm25, sonst nach letzter Nutzung.
    /// </summary>
    private static async Task<List<Guid>> FindIdsAsync(
        CliplyDbContext context,
        SearchQuery query,
        int limit,
        bool usesTrigram,
        CancellationToken cancellationToken)
    {
        var parameters = new List<SqliteParameter>();
        // Every value is bound as @p0, @p1, … in the order added and never spliced into the SQL
        // text.
        string Param(object value)
        {
            var name = $"@p{parameters.Count}";
            parameters.Add(new SqliteParameter(name, value));
            return name;
        }

        // Wraps the escaped term for a substring match: a_b becomes %a\_b%.
        string Like(string t) => Param("%" + EscapeLike(t) + "%");

        // Mit Trigramm-Index gehen nur Begriffe ab MinFtsTermLength Zeichen an MATCH; kürzere werden als
        // Teilstring gesucht. Ohne Trigramm-Index gehen alle Begriffe an MATCH.
        var ftsTerms = usesTrigram
            ? query.Terms.Concat(query.Phrases).Where(t => t.Length >= MinFtsTermLength).ToList()
            : query.Terms.Concat(query.Phrases).ToList();
        // Without the trigram index this list stays empty, so no LIKE predicates are added and
        // every term goes to MATCH as a prefix.
        var shortTerms = usesTrigram
            ? query.Terms.Concat(query.Phrases).Where(t => t.Length < MinFtsTermLength).ToList()
            : [];

        var sql = new System.Text.StringBuilder("SELECT s.Id FROM Snippets AS s");
        // The FTS table is joined only for text queries; MATCH, the LIKE predicates and bm25 all
        // refer to it.
        if (query.HasText)
        {
            sql.Append(" JOIN SnippetsFts ON SnippetsFts.SnippetId = s.Id");
        }
        sql.Append(" WHERE s.IsDeleted = 0");

        if (ftsTerms.Count > 0)
        {
            sql.Append(" AND SnippetsFts MATCH ").Append(Param(BuildMatchExpression(ftsTerms, usesTrigram)));
        }

        var shortTermParameters = shortTerms
            .Select(Like)
            .ToList();
        // Each short term adds its own AND group, so every short term must occur in at least one
        // FTS column.
        foreach (var param in shortTermParameters)
        {
            var columns = FtsColumns.Select(c => $"SnippetsFts.{c} LIKE {param} ESCAPE '\\'");
            sql.Append(" AND (").Append(string.Join(" OR ", columns)).Append(')');
        }

        if (query.Languages.Count > 0)
        {
            sql.Append(" AND s.Language IN (").Append(string.Join(", ", query.Languages.Select(Param))).Append(')');
        }

        // Jeder Tag muss am Snippet hängen.
        foreach (var tag in query.Tags)
        {
            sql.Append(" AND EXISTS (SELECT 1 FROM SnippetTags AS st JOIN Tags AS t ON t.Id = st.TagId")
                .Append(" WHERE st.SnippetId = s.Id AND t.Name = ").Append(Param(tag)).Append(')');
        }

        // Fixierte immer zuerst.
        sql.Append(" ORDER BY s.IsPinned DESC");
        if (!query.HasText)
        {
            // Ohne Text: zuletzt genutzte zuerst, nie genutzte ans Ende.
            sql.Append(", s.LastUsedAt IS NULL, s.LastUsedAt DESC, s.UseCount DESC, s.Title COLLATE NOCASE");
        }
        else
        {
            // Mit Text: Textrelevanz, dann Titeltreffer der kurzen Begriffe, dann Nutzung.
            if (ftsTerms.Count > 0)
            {
                // bm25 gives lower scores to better matches, so ascending order puts the best text
                // hits first.
                sql.Append(", ").Append(Bm25);
            }
            if (shortTermParameters.Count > 0)
            {
                var titleConditions = shortTermParameters.Select(p => $"(SnippetsFts.Title LIKE {p} ESCAPE '\\')");
                // Each LIKE yields 0 or 1, so the sum counts short terms found in the title; two
                // short terms both in the title give 2 and rank above one.
                sql.Append(", (").Append(string.Join(" + ", titleConditions)).Append(") DESC");
            }
            // LastUsedAt IS NULL is 0 for used snippets, so never-used ones sort after used ones.
            sql.Append(", s.UseCount DESC, s.LastUsedAt IS NULL, s.LastUsedAt DESC");
        }
        sql.Append(" LIMIT ").Append(Param(limit));

        // Die Abfrage läuft roh über die Verbindung des Kontexts und liefert nur die IDs.
        var connection = context.Database.GetDbConnection();
        await context.Database.OpenConnectionAsync(cancellationToken);
        try
        {
            var command = connection.CreateCommand();
            await using var _ = command.ConfigureAwait(false);
            command.CommandText = sql.ToString();
            command.Parameters.AddRange(parameters.ToArray());

            var ids = new List<Guid>();
            var reader = await command.ExecuteReaderAsync(cancellationToken);
            await using var __ = reader.ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken))
            {
                // Ids are read as text; a value that is not a GUID makes Guid.Parse throw.
                ids.Add(Guid.Parse(reader.GetString(0)));
            }

            return ids;
        }
        finally
        {
            await context.Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// Setzt jeden Begriff aus <paramref name="tokens"/> als FTS5-Phrase in Anführungszeichen; ohne Trigramm-Index
    /// wird jede Phrase als Präfix gesucht.
    /// </summary>
    private static string BuildMatchExpression(IEnumerable<string> tokens, bool usesTrigram)
    {
        // FTS5 escapes a quote inside a phrase by doubling it: ab"c becomes "ab""c", or "ab""c"*
        // without the trigram index. Space-separated phrases must all match.
        return string.Join(' ', tokens.Select(t => "\"" + t.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"" + (usesTrigram ? string.Empty : "*")));
    }

    /// <summary>Maskiert <c>%</c>, <c>_</c> und den Backslash für LIKE mit <c>ESCAPE '\'</c>.</summary>
    private static string EscapeLike(string value) => value
        .Replace("\\", "\\\\", StringComparison.Ordinal)
        .Replace("%", "\\%", StringComparison.Ordinal)
        .Replace("_", "\\_", StringComparison.Ordinal);
}
