using System.Text;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Cliply.Data;
using Cliply.Data.Seed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Cliply.Tests;

/// <summary>Each test gets its own SQLite file in a temporary folder, started as the program starts it.</summary>
public sealed class DataTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("cliply-tests-").FullName;
    private readonly List<ServiceProvider> _providers = [];

    public void Dispose()
    {
        // Pooled SQLite connections keep the database file open. They are cleared here so the
        // folder can be deleted.
        _providers.ForEach(p => p.Dispose());
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, recursive: true);
    }

    private async Task<ServiceProvider> StartAsync(string name = "data")
    {
        var dataDirectory = Path.Combine(_folder, name);
        // The services are registered the same way the program registers them at start.
        var provider = new ServiceCollection()
            .AddLogging()
            .AddCliplyData(Path.Combine(dataDirectory, "cliply.db"), Path.Combine(dataDirectory, "backups"))
            .BuildServiceProvider();
        _providers.Add(provider);
        // The data folder is created before initialization because SQLite does not create missing
        // folders.
        Directory.CreateDirectory(dataDirectory);
        await provider.GetRequiredService<DatabaseInitializer>().InitializeAsync();
        return provider;
    }

    private static async Task<IReadOnlyList<string>> FindTitlesAsync(IServiceProvider provider, string query) =>
        (await provider.GetRequiredService<ISearchService>().SearchAsync(query)).Select(s => s.Title).ToList();

    [Fact]
    public async Task First_start_seeds_samples_in_the_ui_language_and_a_second_start_adds_nothing()
    {
        Localizer.SetLanguage(AppLanguage.English);
        try
        {
            var first = await StartAsync();
            var snippets = first.GetRequiredService<ISnippetRepository>();
            Assert.Equal(SampleSnippets.Count, await snippets.CountAsync());
            Assert.Equal(24, SampleSnippets.Count);
            // The English seed is searchable at once through a word that appears only in its body.
            Assert.Contains("Show running MySQL queries", await FindTitlesAsync(first, "processlist"));

            // The second start uses the same default folder and must not seed again.
            var second = await StartAsync();
            Assert.Equal(24, await second.GetRequiredService<ISnippetRepository>().CountAsync());
        }
        finally
        {
            // Localizer is process-wide, so Korean is restored for the tests that follow.
            Localizer.SetLanguage(AppLanguage.Korean);
        }
    }

    [Fact]
    public async Task A_restart_rebuilds_a_stale_index_and_refreshes_only_unedited_samples()
    {
        var first = await StartAsync();
        var snippets = first.GetRequiredService<ISnippetRepository>();
        var all = await snippets.GetAllAsync();
        var edited = all.First(s => s.Body.Contains("PROCESSLIST"));
        edited.Title = "My processes";
        // Saving through the repository marks this sample as user-edited, so a restart must leave
        // it alone.
        await snippets.SaveAsync(edited, []);
        var untouched = all.First(s => s.Body.Contains("--no-edit"));

        await using (var context = await first.GetRequiredService<IDbContextFactory<CliplyDbContext>>().CreateDbContextAsync())
        {
            // Raw SQL changes both rows without marking them edited. The interpolated titles
            // become parameters.
            await context.Database.ExecuteSqlAsync($"UPDATE Snippets SET Title = 'stale', Body = 'stale' WHERE Title IN ({untouched.Title}, {edited.Title})");
            // Deleting three index rows leaves 21, so only a rebuild brings the count back to 24.
            await context.Database.ExecuteSqlRawAsync("DELETE FROM SnippetsFts WHERE rowid IN (SELECT rowid FROM SnippetsFts LIMIT 3)");
        }

        var second = await StartAsync();
        // The untouched sample gets its seeded content back, and the edited one keeps the 'stale'
        // title.
        Assert.Equal(untouched.Title, (await second.GetRequiredService<ISnippetRepository>().GetAsync(untouched.Id))!.Title);
        Assert.Equal("stale", (await second.GetRequiredService<ISnippetRepository>().GetAsync(edited.Id))!.Title);
        await using (var context = await second.GetRequiredService<IDbContextFactory<CliplyDbContext>>().CreateDbContextAsync())
        {
            // SqlQueryRaw for a scalar type needs the column to be named Value.
            Assert.Equal(24, await context.Database.SqlQueryRaw<long>("SELECT COUNT(*) AS Value FROM SnippetsFts").SingleAsync());
        }
        // The rebuilt index finds the restored body.
        Assert.Contains(untouched.Title, await FindTitlesAsync(second, "amend"));
    }

    [Fact]
    public async Task A_saved_snippet_is_found_by_word_tag_language_phrase_and_short_word_until_edited()
    {
        var provider = await StartAsync();
        var snippets = provider.GetRequiredService<ISnippetRepository>();
        // Tags are normalized on save, so "#Kube Tools" is stored as "kube-tools". The padded "
        // Bash " still matches "@bash".
        var saved = await snippets.SaveAsync(
            new Snippet { Title = "Kubernetes pods", Body = "kubectl get pods -n zq", Language = " Bash " },
            ["#Kube Tools", "k8s"]);

        Assert.Equal(["k8s", "kube-tools"], saved.Tags.Select(t => t.Name).Order());
        // The two-letter "zq" is among the terms that must still match.
        foreach (var query in new[] { "kubectl", "#kube-tools", "@bash kubectl", "\"get pods\"", "zq" })
        {
            Assert.Contains("Kubernetes pods", await FindTitlesAsync(provider, query));
        }
        Assert.DoesNotContain("Kubernetes pods", await FindTitlesAsync(provider, "@sql kubectl"));

        saved.Body = "helm list";
        // Saving again updates the search index and the tag set. A tag that no snippet uses any
        // more leaves the tag list.
        await snippets.SaveAsync(saved, ["k8s"]);
        Assert.Empty(await FindTitlesAsync(provider, "kubectl"));
        Assert.Contains("Kubernetes pods", await FindTitlesAsync(provider, "helm"));
        Assert.DoesNotContain("kube-tools", await snippets.GetTagNamesAsync());
    }

    [Fact]
    public async Task Deleting_removes_a_snippet_from_list_count_search_and_its_only_tag()
    {
        var provider = await StartAsync();
        var snippets = provider.GetRequiredService<ISnippetRepository>();
        var saved = await snippets.SaveAsync(new Snippet { Title = "Flush DNS", Body = "ipconfig /flushdns" }, ["network-only"]);

        Assert.True(await snippets.DeleteAsync(saved.Id));

        Assert.DoesNotContain(await snippets.GetAllAsync(), s => s.Id == saved.Id);
        // The count drops back to the 24 seeded samples.
        Assert.Equal(24, await snippets.CountAsync());
        Assert.Empty(await FindTitlesAsync(provider, "flushdns"));
        Assert.DoesNotContain("network-only", await snippets.GetTagNamesAsync());
        // Deleting a missing id returns false instead of throwing.
        Assert.False(await snippets.DeleteAsync(saved.Id));
    }

    [Fact]
    public async Task Pinning_orders_first_and_use_and_variable_values_are_kept_per_snippet()
    {
        var provider = await StartAsync();
        var snippets = provider.GetRequiredService<ISnippetRepository>();
        var first = await snippets.SaveAsync(new Snippet { Title = "Zeta echo", Body = "echo {{word}}" }, []);
        var second = await snippets.SaveAsync(new Snippet { Title = "Zeta print", Body = "print {{word}}" }, []);

        Assert.True(await snippets.SetPinnedAsync(second.Id, true));
        Assert.Equal(second.Id, (await snippets.GetAllAsync())[0].Id);
        // An empty query lists everything, with pinned snippets first.
        Assert.Equal("Zeta print", (await FindTitlesAsync(provider, ""))[0]);

        Assert.True(await snippets.RecordUseAsync(first.Id));
        var used = await snippets.GetAsync(first.Id);
        Assert.Equal(1, used!.UseCount);
        Assert.NotNull(used.LastUsedAt);

        await snippets.SaveVariableValuesAsync(first.Id, new Dictionary<string, string> { ["word"] = "hi" });
        // A second save overwrites the value instead of adding to it.
        await snippets.SaveVariableValuesAsync(first.Id, new Dictionary<string, string> { ["word"] = "hello" });
        Assert.Equal("hello", (await snippets.GetVariableValuesAsync(first.Id))["word"]);
        Assert.Empty(await snippets.GetVariableValuesAsync(second.Id));
    }

    [Fact]
    public async Task Global_variables_are_replaced_as_a_whole_and_bad_names_change_nothing()
    {
        var provider = await StartAsync();
        var variables = provider.GetRequiredService<IGlobalVariableRepository>();
        await variables.ReplaceAllAsync([new("company", "Acme"), new("host", "db1"), new("old", "x")]);
        // The whole set is replaced. "old" is gone, and "Company" keeps its new capitalization.
        await variables.ReplaceAllAsync([new("Company", "Acme"), new("host", "db2"), new("new", "y")]);

        static string Names(IEnumerable<GlobalVariable> all) => string.Join(",", all.Select(v => $"{v.Name}={v.Value}"));
        var expected = "Company=Acme,host=db2,new=y";
        Assert.Equal(expected, Names(await variables.GetAllAsync()));

        // A reserved name and a case-insensitive duplicate both throw before anything is written.
        await Assert.ThrowsAsync<ArgumentException>(() => variables.ReplaceAllAsync([new("Date", "x")]));
        await Assert.ThrowsAsync<ArgumentException>(() => variables.ReplaceAllAsync([new("a", "1"), new("A", "2")]));
        // A failed replace leaves the previous set untouched.
        Assert.Equal(expected, Names(await variables.GetAllAsync()));
    }

    [Fact]
    public async Task Export_then_import_merges_snippets_and_variables_after_a_backup()
    {
        var source = await StartAsync("source");
        var sourceSnippets = source.GetRequiredService<ISnippetRepository>();
        await sourceSnippets.SaveAsync(new Snippet { Title = "Only here", Body = "uptime" }, ["exported"]);
        var sample = (await sourceSnippets.GetAllAsync()).First(s => s.Body.Contains("PROCESSLIST"));
        sample.Title = "Edited sample";
        await sourceSnippets.SaveAsync(sample, ["mysql"]);
        await source.GetRequiredService<IGlobalVariableRepository>().ReplaceAllAsync([new("region", "eu")]);

        using var file = new MemoryStream();
        var exported = await source.GetRequiredService<IImportExportService>().ExportAsync(file);
        // 25 snippets is the 24 samples plus "Only here", and there is one variable.
        Assert.Equal(new ExportResult(25, 1), exported);

        var target = await StartAsync("target");
        file.Position = 0;
        var result = await target.GetRequiredService<IImportExportService>().ImportAsync(file);

        // "Only here" is added and the edited sample updated by id. The other 23 identical samples
        // are skipped, and one variable is imported.
        Assert.Equal((1, 1, 23, 1), (result.Added, result.Updated, result.Skipped, result.VariablesImported));
        Assert.True(File.Exists(result.BackupPath));
        // Imported tags replace the target's tags for that snippet.
        Assert.Equal(["mysql"], (await target.GetRequiredService<ISnippetRepository>().GetAsync(sample.Id))!.Tags.Select(t => t.Name));
        Assert.Equal("Edited sample", (await FindTitlesAsync(target, "processlist")).Single());
        Assert.Equal("eu", (await target.GetRequiredService<IGlobalVariableRepository>().GetAllAsync()).Single().Value);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("""{"app":"Other","version":1}""")]
    [InlineData("""{"app":"Cliply","version":2,"snippets":[{"title":"t","body":"b"}]}""")]
    public async Task Import_refuses_a_foreign_or_broken_file_before_any_backup(string content)
    {
        // The cases are text that is not JSON, a file from another app, and an unsupported
        // version.
        var provider = await StartAsync();
        using var file = new MemoryStream(Encoding.UTF8.GetBytes(content));

        await Assert.ThrowsAsync<InvalidDataException>(() => provider.GetRequiredService<IImportExportService>().ImportAsync(file));

        // The file is rejected before a backup is taken, so the backups folder never appears.
        Assert.False(Directory.Exists(Path.Combine(_folder, "data", "backups")));
        Assert.Equal(24, await provider.GetRequiredService<ISnippetRepository>().CountAsync());
    }

    [Fact]
    public async Task Settings_fall_back_to_defaults_and_a_save_is_read_back()
    {
        var path = Path.Combine(_folder, "settings", "settings.json");
        // A missing file and folder give defaults instead of an error.
        var missing = await new SettingsService(path, NullLogger<SettingsService>.Instance).LoadAsync();
        Assert.Equal(AppSettings.CreateDefault(), missing);

        var service = new SettingsService(path, NullLogger<SettingsService>.Instance);
        AppSettings? changed = null;
        service.Changed += s => changed = s;
        // AppSettings compares by value, so a saved copy can be checked with Assert.Equal.
        var saved = AppSettings.CreateDefault() with { Hotkey = "Alt+Q", Theme = ThemeMode.Dark, Language = LanguageMode.English, BodyFont = "D2Coding" };
        await service.SaveAsync(saved);
        Assert.Equal(saved, changed);
        // A fresh instance reads the file from disk, not the cached Current.
        Assert.Equal(saved, await new SettingsService(path, NullLogger<SettingsService>.Instance).LoadAsync());

        // Broken JSON falls back to defaults instead of throwing.
        await File.WriteAllTextAsync(path, "{ broken");
        Assert.Equal(AppSettings.CreateDefault(), await new SettingsService(path, NullLogger<SettingsService>.Instance).LoadAsync());
    }
}
