using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Cliply.Core.Services;

// Localizer.Current is process-wide, so tests that read or switch it must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cliply.Tests;

/// <summary>
/// Tests for parsing, validation and localization that use no database.
/// </summary>
public class CoreTests
{
    private sealed class FixedClipboard(string? text) : IClipboardService
    {
        public Task<bool> SetTextAsync(string value, CancellationToken cancellationToken = default) => Task.FromResult(true);
        public string? GetText() => text;
    }

    private sealed class FixedTime(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
        /// <summary>
        /// The local zone is UTC so {{$time}} renders the fixed instant as 05:06:07 on any machine.
        /// </summary>
        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
    }

    [Fact]
    public void Template_renders_values_first_defaults_and_escapes()
    {
        // Each name is listed once, in order of first appearance. The first default given (22)
        // wins over the later 2222 and also fills the bare {{port}}. \{{raw}} renders as the
        // literal {{raw}}.
        var template = VariableParser.Parse(@"ssh {{user}}@{{host}} -p {{port}} {{port:22}} {{port:2222}} \{{raw}}");

        Assert.Equal(["user", "host", "port"], template.Variables.Select(v => v.Name));
        Assert.Equal("22", template.Variables[2].DefaultValue);
        Assert.Equal("ssh me@box -p 22 22 22 {{raw}}",
            template.Render(new Dictionary<string, string> { ["user"] = "me", ["host"] = "box" }));
    }

    [Fact]
    public void System_variables_resolve_through_the_resolver_and_unknown_ones_stay_as_typed()
    {
        Environment.SetEnvironmentVariable("CLIPLY_TEST_VAR", "from-env");
        var resolver = new SystemVariableResolver(
            new FixedClipboard("clip"),
            [new GlobalVariable { Name = "Company", Value = "Acme" }],
            new FixedTime(new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.Zero)));

        var text = VariableParser.Parse(
            "{{$date:yyyyMMdd}} {{$time}} {{$env:CLIPLY_TEST_VAR}} {{$company}} {{$clipboard}} {{$timestamp}} {{$nope}} {{$env:CLIPLY_UNSET_VAR}}")
            .Render(systemVariables: resolver);

        // The value 1772600767 is the Unix seconds for 2026-03-04 05:06:07 UTC. An unknown system
        // variable and an unset environment variable are left as typed.
        Assert.Equal("20260304 05:06:07 from-env Acme clip 1772600767 {{$nope}} {{$env:CLIPLY_UNSET_VAR}}", text);
        // An empty clipboard leaves the placeholder unchanged.
        Assert.Equal("{{$clipboard}}", VariableParser.Parse("{{$clipboard}}").Render(
            systemVariables: new SystemVariableResolver(new FixedClipboard(null), [], TimeProvider.System)));
    }

    [Fact]
    public void Search_query_splits_tags_languages_phrases_and_terms()
    {
        // Tag and language markers are lower-cased. A lone '#' or '@' is ignored, and an unclosed
        // quote runs to the end of the input.
        var query = SearchQueryParser.Parse("docker #My  @SQL \"log tail\" ps # @ \"open end");

        Assert.Equal(["docker", "ps"], query.Terms);
        Assert.Equal(["log tail", "open end"], query.Phrases);
        Assert.Equal(["sql"], query.Languages);
        Assert.Equal(["my"], query.Tags);
        Assert.True(query.HasText);
        // Tag and language filters alone do not count as text.
        Assert.False(SearchQueryParser.Parse("#git @bash").HasText);
    }

    [Fact]
    public void Snippet_validator_reports_each_bad_field()
    {
        var errors = SnippetValidator.Validate(new Snippet { Title = "  ", Body = " \n" });
        // Whitespace-only fields count as empty. Order() makes the check independent of dictionary
        // order.
        Assert.Equal([nameof(Snippet.Body), nameof(Snippet.Title)], errors.Keys.Order());

        // 201 characters is over the title limit, while the padded " ok " below is accepted.
        var tooLong = SnippetValidator.Validate(new Snippet { Title = new string('a', 201), Body = "x" });
        Assert.Equal([nameof(Snippet.Title)], tooLong.Keys);
        Assert.Empty(SnippetValidator.Validate(new Snippet { Title = " ok ", Body = "x" }));
    }

    [Theory]
    [InlineData("has space", "Validation.VariableNameInvalid")]
    [InlineData("DATE", "Validation.VariableNameReserved")]
    [InlineData("Env", "Validation.VariableNameReserved")]
    public void Global_variable_validator_refuses_bad_and_reserved_names(string name, string key)
    {
        // Reserved names are refused in any letter case. The message names the offending entry,
        // and the valid "ok" before it passes.
        Assert.Equal(Localizer.F(key, name), GlobalVariableValidator.Validate(["ok", name]));
    }

    [Fact]
    public void Global_variable_validator_refuses_duplicates_ignoring_case()
    {
        // Names are trimmed and compared ignoring case, so " NAME " is reported as "NAME".
        Assert.Equal(Localizer.F("Validation.VariableNameDuplicate", "NAME"), GlobalVariableValidator.Validate(["name", " NAME "]));
        // Non-Latin letters, digits, '_' and '-' are allowed in names.
        Assert.Null(GlobalVariableValidator.Validate(["회사", "host_1", "my-var"]));
    }

    [Fact]
    public void Tag_names_are_normalized_and_deduplicated()
    {
        // '#' is stripped, text is lower-cased, inner whitespace becomes one hyphen, and
        // duplicates and blanks are dropped while first-seen order is kept.
        Assert.Equal(["my-tag", "a"], TagNameNormalizer.NormalizeAll([" # My  Tag", "#A", "a", " ", "#"]));
    }

    [Fact]
    public void Localizer_switches_language_and_returns_unknown_keys_as_is()
    {
        var changes = 0;
        // A named local function lets the same handler be removed in finally.
        void OnChanged() => changes++;
        Localizer.LanguageChanged += OnChanged;
        try
        {
            Localizer.SetLanguage(AppLanguage.English);
            Assert.Equal("Copy", Localizer.T("Common.Copy"));
            Localizer.SetLanguage(AppLanguage.Korean);
            Assert.Equal("복사", Localizer.T("Common.Copy"));
            // Setting the current language again raises no event, so the count stays at 2.
            Localizer.SetLanguage(AppLanguage.Korean);
            Assert.Equal(2, changes);
            Assert.Equal("No.Such.Key", Localizer.T("No.Such.Key"));
        }
        finally
        {
            // LanguageChanged is static, so the handler is removed to stop it counting changes
            // made by other tests.
            Localizer.LanguageChanged -= OnChanged;
        }
    }
}
