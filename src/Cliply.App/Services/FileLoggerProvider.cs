using Microsoft.Extensions.Logging;

namespace Cliply.App.Services;

/// <summary>
/// 하루에 파일 하나로 로그를 남깁니다. 보관 기간이 지난 파일은 시작할 때 지웁니다.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly string _directory;
    private readonly object _writeLock = new();

    public FileLoggerProvider(string directory, int retentionDays)
    {
        _directory = directory;
        Directory.CreateDirectory(directory);

        var cutoff = DateTime.Now.AddDays(-retentionDays);
        foreach (var file in new DirectoryInfo(directory).GetFiles("cliply-*.log").Where(f => f.LastWriteTime < cutoff))
        {
            file.Delete();
        }
    }

    /// <summary>오늘 쓰는 로그 파일 경로.</summary>
    public string CurrentFilePath => Path.Combine(_directory, $"cliply-{DateTime.Now:yyyyMMdd}.log");

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
    }

    private void Write(string text)
    {
        lock (_writeLock)
        {
            try
            {
                File.AppendAllText(CurrentFilePath, text);
            }
            catch (IOException)
            {
                // 로그를 못 써도 앱은 계속 동작해야 합니다.
            }
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {category}: {formatter(state, exception)}{Environment.NewLine}";
            provider.Write(exception is null ? line : line + exception + Environment.NewLine);
        }
    }
}
