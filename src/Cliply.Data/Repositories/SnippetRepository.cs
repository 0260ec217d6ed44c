/*
 * Stores snippets with their tags, remembered variable values, pin state and usage counts through
 * EF Core. Each method creates its own context from the factory and disposes it, so no tracked
 * entities carry over between calls. Reads are no-tracking queries with tags loaded. SaveAsync and
 * DeleteAsync run in one transaction that writes the snippet, flushes tag links, deletes tags no
 * snippet links to and updates the full-text index before committing. Pin and usage changes are
 * single bulk UPDATE statements, and every timestamp is UTC from the injected TimeProvider.
 */
using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Cliply.Data.Fts;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data.Repositories;

public sealed class SnippetRepository : ISnippetRepository
{
    private readonly IDbContextFactory<CliplyDbContext> _contextFactory;
    private readonly TimeProvider _timeProvider;

    public SnippetRepository(IDbContextFactory<CliplyDbContext> contextFactory, TimeProvider timeProvider)
    {
        _contextFactory = contextFactory;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Returns null when nothing matches. Unlike SaveAsync, this query does not bypass global query
    /// filters.
    /// </summary>
    public async Task<Snippet?> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Snippets
            .AsNoTracking()
            .Include(s => s.Tags)
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<Snippet>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Descending on a bool puts pinned snippets (true) ahead of unpinned ones, and each group
        // is then sorted by title.
        return await context.Snippets
            .AsNoTracking()
            .Include(s => s.Tags)
            .OrderByDescending(s => s.IsPinned)
            .ThenBy(s => s.Title)
            .ToListAsync(cancellationToken);
    }

    public async Task<int> CountAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Snippets.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Invalid input throws before any database work, with every validation message joined by
    /// spaces. An empty Id inserts a snippet with a new Guid. A non-empty Id that matches no row
    /// inserts a snippet under that Id.
    /// </summary>
    public async Task<Snippet> SaveAsync(Snippet snippet, IEnumerable<string> tagNames, CancellationToken cancellationToken = default)
    {
        var errors = SnippetValidator.Validate(snippet);
        if (errors.Count > 0)
        {
            throw new ArgumentException(string.Join(" ", errors.Values), nameof(snippet));
        }

        var now = UtcNow();
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // IgnoreQueryFilters lets this find rows the global filters would hide, so saving over
        // such a row updates it instead of inserting a duplicate Id.
        var entity = snippet.Id == Guid.Empty
            ? null
            : await context.Snippets.IgnoreQueryFilters().Include(s => s.Tags).FirstOrDefaultAsync(s => s.Id == snippet.Id, cancellationToken);
        if (entity is null)
        {
            // CreatedAt is set only here, so updates keep the original creation time.
            entity = new Snippet { Id = snippet.Id == Guid.Empty ? Guid.NewGuid() : snippet.Id, CreatedAt = now };
            context.Snippets.Add(entity);
        }

        entity.Title = snippet.Title.Trim();
        entity.Body = snippet.Body;
        entity.Description = string.IsNullOrWhiteSpace(snippet.Description) ? null : snippet.Description.Trim();
        entity.Language = SnippetLanguages.Normalize(snippet.Language);
        entity.IsPinned = snippet.IsPinned;
        // Saving a soft-deleted snippet restores it.
        entity.IsDeleted = false;
        entity.UpdatedAt = now;

        await SyncTagsAsync(context, entity, tagNames, now, cancellationToken);
        // Changes must be saved before the raw tag cleanup, which only sees link rows already
        // written to the database. Otherwise a tag just unlinked here would survive the cleanup.
        await context.SaveChangesAsync(cancellationToken);
        await RemoveUnusedTagsAsync(context, cancellationToken);
        // Indexing runs inside the transaction, so a failure rolls back the snippet and tag
        // changes too.
        await FtsIndexer.IndexAsync(context, entity, cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        return entity;
    }

    /// <summary>
    /// Soft delete: the row stays with IsDeleted set, and false means no row was found by the
    /// filtered query.
    /// </summary>
    public async Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        var entity = await context.Snippets.Include(s => s.Tags).FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
        if (entity is null)
        {
            return false;
        }

        entity.IsDeleted = true;
        entity.UpdatedAt = UtcNow();
        // Dropping the links lets RemoveUnusedTagsAsync delete tags this snippet was the last to
        // use.
        entity.Tags.Clear();
        await context.SaveChangesAsync(cancellationToken);
        await RemoveUnusedTagsAsync(context, cancellationToken);
        await FtsIndexer.RemoveAsync(context, id, cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return true;
    }

    public async Task<bool> SetPinnedAsync(Guid id, bool isPinned, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = UtcNow();
        // Runs as one UPDATE without loading the entity, and the affected-row count tells whether
        // the snippet exists.
        var rows = await context.Snippets
            .Where(s => s.Id == id)
            .ExecuteUpdateAsync(
                setters => setters
                    .SetProperty(s => s.IsPinned, isPinned)
                    .SetProperty(s => s.UpdatedAt, now),
                cancellationToken);
        return rows > 0;
    }

    public async Task<bool> RecordUseAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var now = UtcNow();
        // The increment happens in SQL (UseCount 4 becomes 5), so concurrent calls each count once
        // without a read-then-write race.
        var rowsAffected = await context.Snippets.Where(s => s.Id == id).ExecuteUpdateAsync(setters => setters.SetProperty(s => s.UseCount, s => s.UseCount + 1).SetProperty(s => s.LastUsedAt, now).SetProperty(s => s.UpdatedAt, now), cancellationToken);
        return rowsAffected > 0;
    }

    public async Task<IReadOnlyDictionary<string, string>> GetVariableValuesAsync(Guid snippetId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.SnippetVariableValues
            .AsNoTracking()
            .Where(v => v.SnippetId == snippetId)
            .ToDictionaryAsync(v => v.Name, v => v.LastValue, StringComparer.Ordinal, cancellationToken);
    }

    public async Task SaveVariableValuesAsync(Guid snippetId, IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken = default)
    {
        // An empty map returns before a context is even created.
        if (values.Count == 0)
        {
            return;
        }

        var now = UtcNow();
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var snippetExists = await context.Snippets.AnyAsync(s => s.Id == snippetId, cancellationToken);
        // Values for an unknown snippet are dropped silently, with no error.
        if (!snippetExists)
        {
            return;
        }

        var existing = await context.SnippetVariableValues
            .Where(v => v.SnippetId == snippetId)
            .ToDictionaryAsync(v => v.Name, StringComparer.Ordinal, cancellationToken);

        foreach (var (name, value) in values)
        {
            if (existing.TryGetValue(name, out var existingRow))
            {
                // UpdatedAt moves only when the value really changed, so saving the same values
                // again writes nothing for those rows.
                if (existingRow.LastValue != value)
                {
                    existingRow.LastValue = value;
                    existingRow.UpdatedAt = now;
                }
            }
            else
            {
                context.SnippetVariableValues.Add(new SnippetVariableValue
                {
                    SnippetId = snippetId,
                    Name = name,
                    LastValue = value,
                    UpdatedAt = now
                });
            }
        }

        // Updates and inserts go to the database in one SaveChanges call.
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetTagNamesAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Tags.AsNoTracking()
            .OrderBy(t => t.Name)
            .Select(t => t.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Converts the provider's offset time to a UTC DateTime for the entity timestamps.
    /// </summary>
    private DateTime UtcNow() => _timeProvider.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Makes the entity's tag links equal to the normalized names, reusing existing Tag rows where
    /// possible. Example: linked tags [a, b] and input [b, c]: a is unlinked, b is kept, and c is
    /// looked up and created if no row exists.
    /// </summary>
    private static async Task SyncTagsAsync(CliplyDbContext context, Snippet entity, IEnumerable<string> tagNames, DateTime now, CancellationToken cancellationToken)
    {
        var names = TagNameNormalizer.NormalizeAll(tagNames);
        // Matching here is ordinal, so a linked tag whose name differs from an input name only in
        // case is removed.
        entity.Tags.RemoveAll(t => !names.Contains(t.Name, StringComparer.Ordinal));
        var missing = names.Where(n => entity.Tags.All(t => t.Name != n)).ToList();
        if (missing.Count == 0)
        {
            return;
        }

        var existing = await context.Tags
            .Where(t => missing.Contains(t.Name))
            .ToDictionaryAsync(t => t.Name, StringComparer.OrdinalIgnoreCase, cancellationToken);

        foreach (var name in missing)
        {
            if (!existing.TryGetValue(name, out var tag))
            {
                // New tags are added to the context and saved with the snippet by the caller's
                // SaveChangesAsync.
                tag = new Tag { Id = Guid.NewGuid(), Name = name, UpdatedAt = now };
                context.Tags.Add(tag);
            }

            entity.Tags.Add(tag);
        }
    }

    /// <summary>
    /// Deletes every tag that has no SnippetTags row. Because this is raw SQL, it acts only on rows
    /// already saved in the current transaction.
    /// </summary>
    private static async Task RemoveUnusedTagsAsync(CliplyDbContext context, CancellationToken cancellationToken)
    {
        await context.Database.ExecuteSqlRawAsync(
            "DELETE FROM Tags WHERE Id NOT IN (SELECT TagId FROM SnippetTags)",
            cancellationToken);
    }
}
