using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data;

/// <summary>
/// 가져오기 전에 현재 DB를 백업 폴더로 복사합니다. SQLite 온라인 백업을 쓰므로
/// 연결이 열려 있는 동안에도 온전한 사본이 만들어집니다.
/// </summary>
public sealed class DatabaseBackupService(
    IDbContextFactory<CliplyDbContext> contextFactory,
    string backupDirectory,
    TimeProvider timeProvider)
{
    /// <summary>백업 파일을 만들고 그 경로를 돌려줍니다.</summary>
    public async Task<string> BackupAsync(CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(backupDirectory);
        var path = Path.Combine(backupDirectory, $"cliply-{timeProvider.GetLocalNow():yyyyMMdd-HHmmss-fff}.db");

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var source = (SqliteConnection)context.Database.GetDbConnection();
        await source.OpenAsync(cancellationToken);

        // 풀링을 끄면 백업이 끝나는 즉시 사본 파일이 닫힙니다.
        await using var destination = new SqliteConnection(
            new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        await destination.OpenAsync(cancellationToken);
        source.BackupDatabase(destination);
        return path;
    }
}
