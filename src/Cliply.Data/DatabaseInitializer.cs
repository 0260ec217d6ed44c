using Cliply.Core.Localization;
using Cliply.Data.Fts;
using Cliply.Data.Seed;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data;

/// <summary>
/// 시작할 때 DB를 준비합니다: 스키마 생성, FTS 색인 생성·대조, 샘플 스니펫 시드와 갱신.
/// </summary>
public sealed class DatabaseInitializer(
    IDbContextFactory<CliplyDbContext> contextFactory,
    FtsInitializer ftsInitializer,
    TimeProvider timeProvider)
{
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // 마이그레이션이 없으므로 스키마는 EnsureCreated로 만듭니다.
        await using (var context = await contextFactory.CreateDbContextAsync(cancellationToken))
        {
            await context.Database.EnsureCreatedAsync(cancellationToken);
        }

        await ftsInitializer.EnsureCreatedAsync(cancellationToken);
        // 샘플은 현재 화면 언어로 저장합니다.
        await SampleSnippets.SeedAsync(contextFactory, timeProvider, Localizer.Current, cancellationToken);
        await SampleSnippets.RefreshUneditedAsync(contextFactory, cancellationToken);
    }
}
