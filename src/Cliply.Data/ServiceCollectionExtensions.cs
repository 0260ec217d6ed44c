using Cliply.Core.Abstractions;
using Cliply.Data.Fts;
using Cliply.Data.ImportExport;
using Cliply.Data.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cliply.Data;

/// <summary>데이터 계층 서비스 등록.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>SQLite DB(<paramref name="databasePath"/>)와 저장소·검색·가져오기/내보내기·백업·초기화를 등록합니다.</summary>
    public static IServiceCollection AddCliplyData(this IServiceCollection services, string databasePath, string backupDirectory)
    {
        services.AddDbContextFactory<CliplyDbContext>(options =>
            options.UseSqlite(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString()));
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<ISnippetRepository, SnippetRepository>();
        // 색인 종류를 캐시하므로 인스턴스 하나를 공유합니다.
        services.AddSingleton<ISearchService, SearchService>();
        services.AddSingleton<IGlobalVariableRepository, GlobalVariableRepository>();
        services.AddSingleton<IImportExportService, JsonImportExportService>();
        services.AddSingleton(provider => new DatabaseBackupService(
            provider.GetRequiredService<IDbContextFactory<CliplyDbContext>>(),
            backupDirectory,
            provider.GetRequiredService<TimeProvider>()));
        services.AddSingleton<FtsInitializer>();
        services.AddSingleton<DatabaseInitializer>();
        return services;
    }
}
