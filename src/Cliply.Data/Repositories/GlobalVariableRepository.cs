using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data.Repositories;

/// <summary>EF-Core-Implementierung der globalen Variablen — CRUDL bewusst schlank, ohne Supersede-Logik.</summary>
public sealed class GlobalVariableRepository(
    IDbContextFactory<CliplyDbContext> contextFactory,
    TimeProvider timeProvider) : IGlobalVariableRepository
{
    public async Task<IReadOnlyList<GlobalVariable>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.GlobalVariables
            .AsNoTracking()
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task ReplaceAllAsync(
        IEnumerable<KeyValuePair<string, string>> variables,
        CancellationToken cancellationToken = default)
    {
        var wanted = variables.Select(v => new KeyValuePair<string, string>(v.Key.Trim(), v.Value)).ToList();

        // Die getrimmten Namen vor dem Speichern prüfen.
        var problem = GlobalVariableValidator.Validate(wanted.Select(v => v.Key));
        if (problem is not null)
        {
            throw new ArgumentException(problem, nameof(variables));
        }

        // One timestamp for every row written in this call.
        var now = timeProvider.GetUtcNow().UtcDateTime;

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Eine Transaktion um beide SaveChanges-Aufrufe: entweder wird die ganze Liste ersetzt oder nichts.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        // Matches stored names case-insensitively, so "Foo" in the input finds the stored "foo"
        // row.
        var existing = await context.GlobalVariables.ToDictionaryAsync(
            v => v.Name, StringComparer.OrdinalIgnoreCase, cancellationToken);

        var toAdd = new List<GlobalVariable>();
        foreach (var (name, value) in wanted)
        {
            // Each matched row is taken out of the dictionary, so what remains afterwards is
            // exactly the rows absent from the input.
            if (!existing.Remove(name, out var row))
            {
                toAdd.Add(new GlobalVariable { Name = name, Value = value, UpdatedAt = now });
                continue;
            }

            if (row.Name != name)
            {
                // Nur die Schreibweise geändert — den alten Eintrag löschen und unter dem neuen Namen neu
                // anlegen; die Löschungen gehen im ersten SaveChanges vor dem Einfügen raus.
                context.GlobalVariables.Remove(row);
                toAdd.Add(new GlobalVariable { Name = name, Value = value, UpdatedAt = now });
                continue;
            }

            // UpdatedAt moves only when the value really changed.
            if (row.Value != value)
            {
                row.Value = value;
                row.UpdatedAt = now;
            }
        }

        // Übrig bleiben die von der UI gelöschten Namen.
        context.GlobalVariables.RemoveRange(existing.Values);
        // Deletions are flushed in their own SaveChanges so a row dropped for a case-only rename
        // is gone before its replacement is inserted under the new spelling.
        await context.SaveChangesAsync(cancellationToken);

        context.GlobalVariables.AddRange(toAdd);
        await context.SaveChangesAsync(cancellationToken);

        // If anything before this throws, the transaction is disposed without commit and the
        // removals are rolled back too.
        await transaction.CommitAsync(cancellationToken);
    }
}
