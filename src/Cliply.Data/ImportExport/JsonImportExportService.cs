/*
 * Exports non-deleted snippets with their tags, plus any global variables, as one indented
 * camelCase JSON document, and merges such a document back into the database. Import first reads
 * and checks the document, then backs up the database and opens one transaction. Inside it, each
 * snippet is matched by Id, including soft-deleted rows: unknown Ids are added, existing rows are
 * overwritten only by a strictly newer UpdatedAt, and the rest are skipped. Global variables merge
 * by case-insensitive name under the same newer-wins rule. After saving, orphan tags are deleted
 * and the full-text index is rebuilt before commit.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data.ImportExport;

/// <summary>
/// 스니펫 컬렉션을 단일 JSON 파일로 내보내고 가져옵니다. 가져오기/내보내기 계약(<see cref="IImportExportService"/>)을 구현합니다.
/// 가져오기는 UUID 기준으로 병합하며 충돌은 수정 시각이 새로운 쪽이 이깁니다(last-writer-wins).
/// </summary>
public sealed class JsonImportExportService(
    IDbContextFactory<CliplyDbContext> contextFactory,
    DatabaseBackupService backupService,
    TimeProvider timeProvider) : IImportExportService
{
    /// <summary>
    /// Case-insensitive property matching lets import accept hand-edited files in any key casing,
    /// while export always writes camelCase.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        // 한글·기호가 \uXXXX로 이스케이프되지 않도록 합니다(파일 가독성 및 사용자 편집 용이).
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <inheritdoc />
    public async Task<ExportResult> ExportAsync(Stream destination, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // The Snippets query filter applies here, so soft-deleted snippets are never exported.
        var snippets = await context.Snippets
            .AsNoTracking()
            .Include(s => s.Tags)
            .OrderBy(s => s.Title)
            .ToListAsync(cancellationToken);

        var globals = await context.GlobalVariables
            .AsNoTracking()
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);

        // GlobalVariables becomes null when there are none; import treats a null list and an empty
        // list the same way.
        var document = new ExportDocument
        {
            App = "Cliply",
            Version = 1,
            ExportedAt = timeProvider.GetUtcNow().UtcDateTime,
            Snippets = snippets.Select(s => new ExportSnippet
            {
                Id = s.Id,
                Title = s.Title,
                Body = s.Body,
                Description = s.Description ?? string.Empty,
                Language = s.Language,
                Tags = [.. s.Tags.Select(t => t.Name).Order(StringComparer.Ordinal)],
                IsPinned = s.IsPinned,
                UseCount = s.UseCount,
                CreatedAt = s.CreatedAt,
                UpdatedAt = s.UpdatedAt
            }).ToList(),
            GlobalVariables = globals.Count == 0
                ? null
                : globals.Select(v => new ExportGlobalVariable
                {
                    Name = v.Name,
                    Value = v.Value,
                    UpdatedAt = v.UpdatedAt
                }).ToList()
        };

        await JsonSerializer.SerializeAsync(destination, document, JsonOptions, cancellationToken);

        return new ExportResult(snippets.Count, globals.Count);
    }

    /// <inheritdoc />
    public async Task<ImportResult> ImportAsync(Stream source, CancellationToken cancellationToken = default)
    {
        // Parsing and version checks run before the backup, so a malformed file throws
        // InvalidDataException without creating a backup or opening a transaction.
        var document = await ReadDocumentAsync(source, cancellationToken);

        // 가져오기 전에 현재 DB를 별도 사본으로 백업합니다.
        var backupPath = await backupService.BackupAsync(cancellationToken);

        var added = 0;
        var updated = 0;
        var skipped = 0;
        var now = timeProvider.GetUtcNow().UtcDateTime;

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // Keyed case-insensitively, so "Work" in the file reuses an existing "work" tag; Apply
        // adds newly created tags here so later items in the same import share them.
        var tagCache = await context.Tags
            .ToDictionaryAsync(t => t.Name, StringComparer.OrdinalIgnoreCase, cancellationToken);

        var seenIds = new HashSet<Guid>();

        foreach (var item in document.Snippets ?? [])
        {
            // An item without an Id gets a fresh one, so it is always added as a new snippet.
            var id = item.Id == Guid.Empty ? Guid.NewGuid() : item.Id;

            // The Id is recorded before validation, so a later duplicate is skipped even when the
            // first occurrence was invalid; the first occurrence wins regardless of timestamps.
            if (!seenIds.Add(id) || !IsValid(item))
            {
                skipped++;
                continue;
            }

            // A missing UpdatedAt becomes the import time, so such an item overwrites any existing
            // row last changed before the import.
            var updatedAt = ToUtc(item.UpdatedAt) ?? now;

            // 소프트 삭제된 항목도 매칭해 같은 Id의 스니펫이 중복 생성되지 않게 합니다.
            var existing = await context.Snippets
                .IgnoreQueryFilters()
                .Include(s => s.Tags)
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            if (existing is null)
            {
                var snippet = new Snippet { Id = id };
                context.Snippets.Add(snippet);
                Apply(context, snippet, item, updatedAt, now, tagCache);
                added++;
            }
            else if (updatedAt > existing.UpdatedAt)
            {
                // Equal timestamps fall through to skipped; an overwrite also revives a
                // soft-deleted snippet, because Apply clears IsDeleted.
                Apply(context, existing, item, updatedAt, now, tagCache);
                updated++;
            }
            else
            {
                skipped++;
            }
        }

        // Variables are staged on the same context, so the single SaveChanges below persists
        // snippets, tags and variables together.
        var variablesImported = await ImportGlobalVariablesAsync(context, document.GlobalVariables, now, cancellationToken);

        // Saving must come first, because the raw tag cleanup and the index rebuild read only what
        // is already written, including the join rows removed by Tags.Clear.
        await context.SaveChangesAsync(cancellationToken);

        // 더 이상 어떤 스니펫에도 속하지 않은 태그를 정리합니다.
        await context.Database.ExecuteSqlRawAsync(
            "DELETE FROM Tags WHERE Id NOT IN (SELECT TagId FROM SnippetTags)",
            cancellationToken);

        // RebuildAllAsync detects the open transaction and joins it, so the index rewrite commits
        // or rolls back together with the import.
        await Fts.FtsIndexer.RebuildAllAsync(context, cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        return new ImportResult(added, updated, skipped, backupPath)
        {
            VariablesImported = variablesImported
        };
    }

    /// <summary>
    /// 전역 변수를 이름 기준 키 병합 + last-writer-wins로 가져옵니다. 없는 이름은 새로 추가합니다.
    /// </summary>
    private static async Task<int> ImportGlobalVariablesAsync(
        CliplyDbContext context,
        List<ExportGlobalVariable>? items,
        DateTime now,
        CancellationToken cancellationToken)
    {
        // Both null and empty lists import nothing and report 0.
        if (items is null || items.Count == 0)
        {
            return 0;
        }

        var variables = await context.GlobalVariables
            .ToDictionaryAsync(v => v.Name, StringComparer.OrdinalIgnoreCase, cancellationToken);

        var imported = 0;

        foreach (var item in items)
        {
            // A null name becomes an empty string and goes through the same validation; a rejected
            // name is skipped silently and not counted.
            var name = item.Name?.Trim() ?? string.Empty;

            if (GlobalVariableValidator.Validate([name]) is not null)
            {
                continue;
            }

            var updatedAt = ToUtc(item.UpdatedAt) ?? now;

            if (!variables.TryGetValue(name, out var existing))
            {
                existing = new GlobalVariable
                {
                    Name = name,
                    Value = item.Value ?? string.Empty,
                    UpdatedAt = updatedAt
                };

                context.GlobalVariables.Add(existing);
                // Storing the new entity means a later item differing only in name casing is
                // compared against it: for example "Host" at 10:00 is added, "host" at 09:00 is
                // ignored, and "host" at 11:00 replaces the value.
                variables[name] = existing;
                imported++;
                continue;
            }

            // imported counts both additions and newer-wins replacements; equal or older
            // timestamps change nothing.
            if (updatedAt > existing.UpdatedAt)
            {
                existing.Value = item.Value ?? string.Empty;
                existing.UpdatedAt = updatedAt;
                imported++;
            }
        }

        return imported;
    }

    private static async Task<ExportDocument> ReadDocumentAsync(Stream source, CancellationToken cancellationToken)
    {
        ExportDocument? document;

        try
        {
            // DeserializeAsync returns null for a literal JSON null, which the check below rejects
            // as not a Cliply file.
            document = await JsonSerializer.DeserializeAsync<ExportDocument>(source, JsonOptions, cancellationToken);
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException(Localizer.T("Import.InvalidJson"), exception);
        }

        if (document is null || !string.Equals(document.App, "Cliply", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(Localizer.T("Import.NotCliply"));
        }

        if (document.Version != 1)
        {
            throw new InvalidDataException(Localizer.F("Import.UnsupportedVersion", document.Version));
        }

        return document;
    }

    /// <summary>
    /// Only Title and Body are checked, using a throwaway snippet in which nulls become empty
    /// strings.
    /// </summary>
    private static bool IsValid(ExportSnippet item) =>
        SnippetValidator.Validate(new Snippet { Title = item.Title ?? string.Empty, Body = item.Body ?? string.Empty }).Count == 0;

    private static void Apply(
        CliplyDbContext context,
        Snippet snippet,
        ExportSnippet item,
        DateTime updatedAt,
        DateTime now,
        Dictionary<string, Tag> tagCache)
    {
        snippet.Title = item.Title.Trim();
        snippet.Body = item.Body;
        snippet.Description = string.IsNullOrWhiteSpace(item.Description) ? null : item.Description.Trim();
        snippet.Language = SnippetLanguages.Normalize(item.Language);
        snippet.IsPinned = item.IsPinned;
        // A negative count is clamped, so -3 is stored as 0.
        snippet.UseCount = Math.Max(0, item.UseCount);
        // A missing CreatedAt falls back to the item's effective UpdatedAt.
        snippet.CreatedAt = ToUtc(item.CreatedAt) ?? updatedAt;
        snippet.UpdatedAt = updatedAt;
        snippet.IsDeleted = false;

        // The tag set is replaced, not merged, so tags absent from the file are unlinked from this
        // snippet.
        snippet.Tags.Clear();

        foreach (var name in TagNameNormalizer.NormalizeAll(item.Tags ?? []))
        {
            if (!tagCache.TryGetValue(name, out var tag))
            {
                tag = new Tag { Id = Guid.NewGuid(), Name = name, UpdatedAt = now };
                context.Tags.Add(tag);
                tagCache[name] = tag;
            }

            snippet.Tags.Add(tag);
        }
    }

    /// <summary>
    /// Utc values pass through, Local values are shifted by the machine's offset, and Unspecified
    /// values keep their clock time but are relabeled as UTC (09:00 stays 09:00 UTC); null stays
    /// null.
    /// </summary>
    private static DateTime? ToUtc(DateTime? value) => value?.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.Value.ToUniversalTime(),

        // Kind가 명시되지 않은 값은 UTC로 간주합니다.
        _ when value is not null => DateTime.SpecifyKind(value.Value, DateTimeKind.Utc),
        _ => value
    };
}
