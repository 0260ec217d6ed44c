using Cliply.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data.Fts;

/// <summary>
/// FTS5 테이블(<see cref="TableName"/>)의 쓰기 전담 유틸. 트리거 없이
/// 스니펫 저장/삭제 시 명시적으로 동기화합니다(DELETE 후 INSERT).
/// </summary>
public static class FtsIndexer
{
    /// <summary>
    /// The SQL in RemoveAsync, InsertAsync and FtsInitializer spells this name literally; all of
    /// them must change together.
    /// </summary>
    public const string TableName = "SnippetsFts";

    /// <summary>스니펫의 인덱스 키(= SnippetId UNINDEXED 컬럼 값)를 만듭니다. EF Core가 Snippets.Id에 쓰는 대문자 형식과 같아야 조인됩니다.</summary>
    public static string Key(Guid id) => id.ToString("D").ToUpperInvariant();

    /// <summary>스니펫의 태그를 인덱스에 넣을 공백 구분 문자열로 만듭니다.</summary>
    public static string JoinTags(Snippet snippet) =>
        string.Join(' ', snippet.Tags.Select(t => t.Name).Order(StringComparer.Ordinal));

    /// <summary>스니펫을 인덱스에 다시 넣습니다. 호출자의 트랜잭션 안에서 동작합니다.</summary>
    public static async Task IndexAsync(CliplyDbContext context, Snippet snippet, CancellationToken cancellationToken = default)
    {
        // Deleting first keeps a reindexed snippet from having two index rows.
        await RemoveAsync(context, snippet.Id, cancellationToken);
        await InsertAsync(context, snippet, cancellationToken);
    }

    /// <summary>스니펫의 인덱스 항목을 제거합니다. 소프트 삭제는 행이 물리 제거되지 않으므로 명시적 프루닝이 필요합니다.</summary>
    public static Task RemoveAsync(CliplyDbContext context, Guid snippetId, CancellationToken cancellationToken = default) =>
        context.Database.ExecuteSqlAsync(
            $"DELETE FROM SnippetsFts WHERE SnippetId = {Key(snippetId)}",
            cancellationToken);

    /// <summary>전체 스니펫으로 인덱스를 처음부터 다시 만듭니다.</summary>
    public static async Task RebuildAllAsync(CliplyDbContext context, CancellationToken cancellationToken = default)
    {
        // Joins the caller's transaction when one is open and commits only a transaction it
        // started itself.
        var ownTransaction = context.Database.CurrentTransaction is null;

        await using var transaction = ownTransaction
            ? await context.Database.BeginTransactionAsync(cancellationToken)
            : null;

        await context.Database.ExecuteSqlRawAsync($"DELETE FROM {TableName}", cancellationToken);

        // The query filter excludes soft-deleted snippets, so they drop out of the index on
        // rebuild.
        var snippets = await context.Snippets
            .AsNoTracking()
            .Include(s => s.Tags)
            .ToListAsync(cancellationToken);

        foreach (var snippet in snippets)
        {
            await InsertAsync(context, snippet, cancellationToken);
        }

        if (transaction is not null)
        {
            await transaction.CommitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Interpolated values are sent as parameters. A null description is indexed as an empty
    /// string.
    /// </summary>
    private static Task InsertAsync(CliplyDbContext context, Snippet snippet, CancellationToken cancellationToken) =>
        context.Database.ExecuteSqlAsync(
            $"""
            INSERT INTO SnippetsFts (SnippetId, Title, Body, Description, Tags)
            VALUES ({Key(snippet.Id)}, {snippet.Title}, {snippet.Body}, {snippet.Description ?? string.Empty}, {JoinTags(snippet)})
            """,
            cancellationToken);
}
