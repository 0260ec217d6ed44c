using Cliply.Core.Models;

namespace Cliply.Core.Abstractions;

/// <summary>Copies text to the Windows clipboard.</summary>
public interface IClipboardService
{
    /// <summary>Sets the clipboard text. Returns <c>false</c> on transient failure (e.g. another process holds the clipboard).</summary>
    Task<bool> SetTextAsync(string text, CancellationToken cancellationToken = default);

    /// <summary>Reads the current clipboard text, or <c>null</c> when it holds no text or the clipboard stays busy.</summary>
    string? GetText();
}

/// <summary>Stores the global variables.</summary>
public interface IGlobalVariableRepository
{
    /// <summary>Every global variable, ordered by name.</summary>
    Task<IReadOnlyList<GlobalVariable>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Replaces all global variables with the given set.</summary>
    Task ReplaceAllAsync(IEnumerable<KeyValuePair<string, string>> variables, CancellationToken cancellationToken = default);
}

/// <summary>Counts of what an import wrote.</summary>
public sealed record ImportResult(int Added, int Updated, int Skipped, string BackupPath)
{
    /// <summary>Global variables applied. Zero when the file carried none.</summary>
    public int VariablesImported { get; init; }
}

/// <summary>Counts of what an export wrote.</summary>
public sealed record ExportResult(int Snippets, int Variables);

/// <summary>JSON export and import of the snippet library.</summary>
public interface IImportExportService
{
    /// <summary>Writes the whole library to <paramref name="destination"/> as JSON.</summary>
    Task<ExportResult> ExportAsync(Stream destination, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads a JSON file from <paramref name="source"/> and merges its snippets in.
    /// Throws <see cref="FormatException"/> when the file is not a valid Cliply file (nothing is changed),
    /// and <see cref="InvalidOperationException"/> when the merge itself fails (<see cref="ImportResult.BackupPath"/> names the database copy taken first).
    /// </summary>
    Task<ImportResult> ImportAsync(Stream source, CancellationToken cancellationToken = default);
}

/// <summary>Full-text search over the library.</summary>
public interface ISearchService
{
    /// <summary>Results ordered best match first, then pinned snippets, then most recently used.</summary>
    Task<IReadOnlyList<Snippet>> SearchAsync(string? queryText, int limit = DefaultLimit, CancellationToken cancellationToken = default);

    /// <summary>The row cap a query uses unless it asks for more.</summary>
    public const int DefaultLimit = 30;
}

/// <summary>CRUD over snippets, tags and saved variable values.</summary>
public interface ISnippetRepository
{
    /// <summary>
    /// The nullable result means callers must handle an id that has no stored snippet. The other
    /// id-based members report that case as false instead.
    /// </summary>
    Task<Snippet?> GetAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// This takes no row cap, unlike SearchAsync, which stops at ISearchService.DefaultLimit (30)
    /// unless a larger limit is passed. With a large library, the whole list comes back in one
    /// call.
    /// </summary>
    Task<IReadOnlyList<Snippet>> GetAllAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Use this when only the number is needed, so the full list isn't loaded through GetAllAsync.
    /// </summary>
    Task<int> CountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts a new snippet, or replaces the stored row when the id is already stored.
    /// The created timestamp is only set by the database on insert and never overwritten afterwards.
    /// Pinned snippets are never marked archived, even when <see cref="Snippet.IsArchived"/> says so.
    /// </summary>
    Task<Snippet> SaveAsync(Snippet snippet, IEnumerable<string> tagNames, CancellationToken cancellationToken = default);

    /// <summary>Removes the snippet. Returns <c>false</c> when the id is unknown.</summary>
    Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Marks the snippet pinned or not. Pinning also clears the archived flag. Returns <c>false</c> when the id is unknown.</summary>
    Task<bool> SetPinnedAsync(Guid id, bool isPinned, CancellationToken cancellationToken = default);

    /// <summary>Records a copy: sets Last_Used_At, bumps Use_Count, stamps Updated_At. Returns <c>false</c> when the id is unknown.</summary>
    Task<bool> RecordUseAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Variable values remembered from the snippet's last copy.</summary>
    Task<IReadOnlyDictionary<string, string>> GetVariableValuesAsync(Guid snippetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the values that GetVariableValuesAsync returns later, so the next copy of the same
    /// snippet can offer them again. The snippet id is the key, so values saved for one snippet
    /// never appear for another.
    /// </summary>
    Task SaveVariableValuesAsync(Guid snippetId, IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken = default);

    /// <summary>Every tag name in use, ordered by name.</summary>
    Task<IReadOnlyList<string>> GetTagNamesAsync(CancellationToken cancellationToken = default);
}

/// <summary>Loads and saves settings and keeps them live.</summary>
public interface ISettingsService
{
    /// <summary>The settings applied right now. Never <c>null</c>.</summary>
    AppSettings Current { get; }

    /// <summary>Raised after <see cref="SaveAsync"/> finishes, so open windows can re-render.</summary>
    event Action<AppSettings>? Changed;

    /// <summary>
    /// Reads the settings from disk. A missing or unreadable file yields
    /// <see cref="AppSettings.CreateDefault"/>, which is what a first launch gets.
    /// Never throws for a bad file; corruption is logged and treated as absent.
    /// </summary>
    Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the settings to disk, applies them and raises <see cref="Changed"/>.
    /// The file is written to a temporary sibling and renamed over the target, so a
    /// crash in mid-write never leaves a half-written file. Throws the underlying
    /// I/O exception when the write fails; <see cref="Current"/> is unchanged then.
    /// </summary>
    Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default);
}
