using Cliply.Core.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Cliply.Data.Fts;

/// <summary>
/// 전체 텍스트 검색(FTS5) 가상 테이블을 생성하고 주 테이블과의 개수를 대조합니다.
/// 가상 테이블은 DbSet이 아닌 Raw SQL로만 접근하며,
/// <see cref="FtsIndexer"/>가 쓰기(DELETE+INSERT)를 명시적으로 수행합니다.
/// </summary>
public sealed class FtsInitializer(
    IDbContextFactory<CliplyDbContext> contextFactory,
    ILogger<FtsInitializer> logger)
{
    /// <summary>
    /// {0} is filled by string.Format, so any literal braces added to this template must be
    /// doubled.
    /// </summary>
    private const string CreateTableSqlTemplate =
        """
        CREATE VIRTUAL TABLE IF NOT EXISTS SnippetsFts USING fts5(
            SnippetId UNINDEXED,
            Title,
            Body,
            Description,
            Tags,
            tokenize = '{0}'
        )
        """;

    public async Task EnsureCreatedAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // The table is created only when missing. An existing table keeps its tokenizer, which
        // UsesTrigramAsync reports.
        if (await GetTableSqlAsync(context, cancellationToken) is null)
        {
            await CreateTableAsync(context, cancellationToken);
        }

        // Filtered count excludes soft-deleted snippets, matching what RebuildAllAsync indexes.
        var snippetCount = await context.Snippets.CountAsync(cancellationToken);

        // SqlQueryRaw for a scalar type maps the column named Value, hence the alias.
        var ftsCount = await context.Database
            .SqlQueryRaw<long>("SELECT COUNT(*) AS Value FROM SnippetsFts")
            .SingleAsync(cancellationToken);

        // Only row counts are compared, so a rebuild runs only when they differ.
        if (snippetCount != ftsCount)
        {
            // 색인이 조용히 어긋나면 검색이 결과를 잃고 이를 알아챌 수단이 없으므로 전체 재색인합니다.
            logger.LogInformation(
                "FTS 색인 개수 불일치(스니펫 {SnippetCount}, 색인 {FtsCount}) — 전체 재색인",
                snippetCount,
                ftsCount);

            await FtsIndexer.RebuildAllAsync(context, cancellationToken);
        }
    }

    /// <summary>기존 테이블의 토크나이저가 trigram인지 확인합니다.</summary>
    public static async Task<bool> UsesTrigramAsync(CliplyDbContext context, CancellationToken cancellationToken = default)
    {
        var tableSql = await GetTableSqlAsync(context, cancellationToken);

        // Reads the stored CREATE statement, because the tokenizer is fixed at creation time.
        return tableSql?.Contains("trigram", StringComparison.OrdinalIgnoreCase) == true;
    }

    private async Task CreateTableAsync(CliplyDbContext context, CancellationToken cancellationToken)
    {
        // trigram 토크나이저는 SQLite 3.34.0+가 필요합니다. 지원 여부는 예외로만 판정하고
        // unicode61로 폴백합니다.
        try
        {
            await context.Database.ExecuteSqlRawAsync(
                string.Format(CreateTableSqlTemplate, "trigram"),
                cancellationToken);
        }
        catch (SqliteException exception)
        {
            logger.LogWarning(exception, "trigram 토크나이저를 쓸 수 없어 unicode61로 FTS 테이블을 만듭니다.");

            // The unicode61 fallback runs only when the trigram create throws a SqliteException.
            await context.Database.ExecuteSqlRawAsync(
                string.Format(CreateTableSqlTemplate, "unicode61"),
                cancellationToken);
        }
    }

    /// <summary>FTS 가상 테이블의 CREATE 문. 없으면 null.</summary>
    private static Task<string?> GetTableSqlAsync(CliplyDbContext context, CancellationToken cancellationToken) =>
        context.Database.SqlQuery<string?>(
                $"SELECT sql AS Value FROM sqlite_master WHERE type = 'table' AND name = {FtsIndexer.TableName}")
            .SingleOrDefaultAsync(cancellationToken);
}
