using System.Text.Json;
using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Cliply.Data.ImportExport;
using Microsoft.Extensions.Logging;

namespace Cliply.Data;

/// <summary>설정을 JSON 파일로 읽고 씁니다.</summary>
public sealed class SettingsService(string path, ILogger<SettingsService> logger) : ISettingsService
{
    /// <inheritdoc />
    public AppSettings Current { get; private set; } = AppSettings.CreateDefault();

    /// <inheritdoc />
    public event Action<AppSettings>? Changed;

    /// <inheritdoc />
    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var stream = File.OpenRead(path);
            Current = await JsonSerializer.DeserializeAsync<AppSettings>(stream, JsonImportExportService.JsonOptions, cancellationToken)
                ?? AppSettings.CreateDefault();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // 파일이 없거나 읽을 수 없으면 기본값으로 시작합니다.
            logger.LogWarning(ex, "설정 파일을 읽지 못해 기본값을 씁니다: {Path}", path);
            Current = AppSettings.CreateDefault();
        }

        return Current;
    }

    /// <inheritdoc />
    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temporary = path + ".tmp";
        await using (var stream = File.Create(temporary))
        {
            await JsonSerializer.SerializeAsync(stream, settings, JsonImportExportService.JsonOptions, cancellationToken);
        }

        File.Move(temporary, path, overwrite: true);
        Current = settings;
        Changed?.Invoke(settings);
    }
}
