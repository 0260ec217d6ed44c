/*
 * Seeds a fixed list of bilingual sample snippets into the database and keeps stored samples the
 * user has not touched in step with the current definitions. ToSnippet turns each Sample into a
 * Snippet. It picks the Korean or English text, derives a fixed ID from the sample number and
 * language, and stamps both timestamps with SeededAt. SeedAsync inserts every sample into an empty
 * store; otherwise it inserts only samples numbered TopUpFrom or higher that exist in neither
 * language. It creates or reuses tags and rebuilds the full-text index in one transaction.
 * RefreshUneditedAsync rewrites rows whose UpdatedAt still equals SeededAt, drops variable values
 * their new body no longer uses, and reindexes them.
 */
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Cliply.Data.Fts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Cliply.Data.Seed;

/// <summary>
/// 처음 실행할 때 보여 줄 샘플 snippet. 사용자가 편집한 것은 건드리지 않고,
/// 한 개도 없을 때만 넣는 게 원칙인데, 샘플을 추가한 업데이트에서는 「아직
/// 저장된 게 있어도」 <see cref="TopUpFrom"/>번 이후의 빠진 샘플만 보충한다.
///
/// 현재 머신의 언어로 저장한다. 본문에 개인 정보는 넣지 않는다.
/// </summary>
public static class SampleSnippets
{
    // 이미 저장된 snippet이 있을 때 보충 대상이 되는 첫 샘플 번호
    private const int TopUpFrom = 12;

    /// <summary>샘플 개수.</summary>
    public static int Count => Samples.Length;

    /// <summary>지정한 언어의 (정의, 태그 이름) 목록 — 시드와 「건드리지 않은 샘플」 갱신이 같은 내용이 되도록 한곳에서 만든다.</summary>
    public static IReadOnlyList<(Snippet Snippet, string[] Tags)> For(AppLanguage language) =>
        Samples.Select(s => (Snippet: ToSnippet(s, language), Tags: s.Tags)).ToList();

    /// <summary>비어 있으면 전부, 비어 있지 않으면 빠진 샘플만 저장한다 — 이미 저장된 샘플은 건드리지 않는다.</summary>
    public static async Task<int> SeedAsync(
        IDbContextFactory<CliplyDbContext> contextFactory,
        TimeProvider timeProvider,
        AppLanguage language,
        CancellationToken cancellationToken = default
    )
    {
        // The context is disposed when the method returns, so every query, the transaction and the
        // index rebuild below share this one context.
        await using CliplyDbContext context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // IgnoreQueryFilters counts rows that a global query filter would hide, so a store whose
        // only rows are filtered out still counts as non-empty and gets no full seed.
        bool isEmpty = !await context.Snippets.IgnoreQueryFilters().AnyAsync(cancellationToken);

        // With an empty store every sample is a candidate. Otherwise only numbers from TopUpFrom
        // up are candidates, so samples 1 to 11 are never added to a store that already holds
        // anything.
        List<Sample> candidates = Samples.Where(s => isEmpty || s.Number >= TopUpFrom).ToList();
        // In a non-empty store, a candidate is dropped if either of its language IDs is found. A
        // row the user deleted or edited therefore blocks re-insertion, as does a row seeded under
        // the other language.
        if (!isEmpty)
        {
            // 어느 언어판의 ID든 있으면 저장됐던 샘플 — 그대로 둔다
            // (사용자가 지웠거나 고친 것도 마찬가지)
            List<Guid> candidateIds = candidates.SelectMany(s => new[]
            {
                ToSnippet(s, AppLanguage.Korean).Id,
                ToSnippet(s, AppLanguage.English).Id,
            }).ToList();
            // Filters are ignored here as well, so a stored row that is hidden by a query filter
            // still counts as present. The sample then is not inserted a second time.
            List<Guid> present = await context.Snippets.IgnoreQueryFilters()
                .Where(s => candidateIds.Contains(s.Id)).Select(s => s.Id).ToListAsync(cancellationToken);
            // A sample must be absent in both languages to survive. For example, if the Korean row
            // for sample 13 exists and the app now runs in English, the English row for 13 is not
            // added.
            candidates = candidates.Where(s =>
                !present.Contains(ToSnippet(s, AppLanguage.Korean).Id) &&
                !present.Contains(ToSnippet(s, AppLanguage.English).Id)).ToList();
        }

        // Returns before opening a transaction when there is nothing to insert, so a top-up with
        // no new samples does no writes.
        if (candidates.Count == 0)
        {
            // Zero means no snippets were added, either because all candidates were present or
            // because there were none.
            return 0;
        }

        // The inserts and the index rebuild share this transaction. Disposing it without a commit,
        // for example after an exception, rolls back both, so the store never holds samples that
        // are missing from the index.
        await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // Used only for the UpdatedAt of newly created tags. The snippets themselves keep
        // SeededAt, which marks them as unedited.
        DateTime now = timeProvider.GetUtcNow().UtcDateTime;
        // Loads every existing tag keyed by name with case-insensitive lookup, so a stored tag is
        // reused instead of being duplicated when only its case differs.
        Dictionary<string, Tag> tagsByName = await context.Tags.ToDictionaryAsync(
            t => t.Name, StringComparer.OrdinalIgnoreCase, cancellationToken);

        // Each candidate is built in the requested language only. The row ID therefore carries
        // that language's fourth group (8000 or 8001) along with the sample number.
        List<(Snippet Snippet, string[] Tags)> samples = candidates.Select(s =>
            (Snippet: ToSnippet(s, language), Tags: s.Tags)).ToList();

        // Tags are attached before the snippet is added, so a single SaveChanges writes the
        // snippets, the new tags and their links together.
        foreach ((Snippet snippet, string[] tagNames) in samples)
        {
            // Raw sample tag names go through the same normalizer as other tag input, and the
            // normalized form is the key used for lookup and storage.
            foreach (string normalized in TagNameNormalizer.NormalizeAll(tagNames))
            {
                // A name not yet in the dictionary gets a new Tag. A name already seen, whether
                // stored earlier or created for an earlier sample in this loop, reuses that
                // instance.
                if (!tagsByName.TryGetValue(normalized, out Tag? tag))
                {
                    // A new GUID and the current UTC time are assigned. Only the sample snippets
                    // use fixed IDs; tags do not.
                    tag = new Tag { Id = Guid.NewGuid(), Name = normalized, UpdatedAt = now };
                    // Registering the new tag here makes later samples with the same name share
                    // it. For example, powershell appears on samples 12, 13 and 15, and only one
                    // tag is created for it.
                    tagsByName[normalized] = tag;
                    // Tracked as an insert; nothing reaches the database until SaveChanges below.
                    context.Tags.Add(tag);
                }

                // Links the tag to the snippet through the navigation collection, and SaveChanges
                // writes the relationship.
                snippet.Tags.Add(tag);
            }

            // The snippet is added with its derived fixed ID, so a later SeedAsync or
            // RefreshUneditedAsync call can find it again by that ID.
            context.Snippets.Add(snippet);
        }

        // Saving first makes the new rows visible to the index rebuild, which runs inside the same
        // transaction.
        await context.SaveChangesAsync(cancellationToken);
        // Rebuilds the whole full-text index instead of indexing only the inserted rows.
        await FtsIndexer.RebuildAllAsync(context, cancellationToken);

        // Commits the inserts and the rebuilt index together.
        await transaction.CommitAsync(cancellationToken);
        // Returns the number of snippets inserted, which is the candidate count after filtering.
        return samples.Count;
    }

    /// <summary>
    /// 현재 샘플 정의에 맞춰 「건드리지 않은 샘플」을 갱신한다 — 업데이트로 고친 내용(언어·제목·
    /// 본문·설명)이 기존 사용자에게 바로 보이도록. 본문에서 사라진 변수의 저장된 값은
    /// 같은 트랜잭션에서 지운다.
    /// Seed가 처음 쓴 내용 그대로(<see cref="SeededAt"/>)인 것만 — 사용자가 고친 샘플은 건드리지 않는다.
    /// </summary>
    public static async Task<int> RefreshUneditedAsync(
        IDbContextFactory<CliplyDbContext> contextFactory,
        CancellationToken cancellationToken = default
    )
    {
        // Builds both language versions of every sample, keyed by ID. The IDs differ by language
        // in the fourth group and by number in the last, so ToDictionary meets no duplicate key
        // while sample numbers stay unique.
        Dictionary<Guid, Snippet> definitions = Samples.SelectMany(s => new[]
        {
            ToSnippet(s, AppLanguage.Korean),
            ToSnippet(s, AppLanguage.English),
        }).ToDictionary(s => s.Id);
        // A plain list of IDs for the Contains query below, covering both language versions of
        // every sample.
        List<Guid> ids = [.. definitions.Keys];

        // Uses its own context, independent of any context SeedAsync used.
        await using CliplyDbContext context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Unlike SeedAsync, this query keeps the global query filters, so rows those filters hide
        // are not refreshed. Each row is loaded with its tags.
        List<Snippet> rows = await context.Snippets.Include(s => s.Tags)
            .Where(s => ids.Contains(s.Id)).ToListAsync(cancellationToken);

        // Collects only rows whose content is actually rewritten; these decide whether a
        // transaction is needed and which rows are reindexed.
        var changed = new List<Snippet>();
        // Each row loaded matches a definition ID, so the dictionary lookup below always finds an
        // entry.
        foreach (Snippet row in rows)
        {
            // The row's ID already fixes its language, so a Korean row is compared with and
            // refreshed from the Korean definition even if the app now runs in English.
            Snippet current = definitions[row.Id];
            // Any UpdatedAt other than SeededAt counts as a user edit, and the row is skipped.
            // This method never changes UpdatedAt, so a refreshed row still qualifies on later
            // runs.
            if (row.UpdatedAt != SeededAt)
            {
                // Edited rows keep their title, body, description, language and stored variable
                // values unchanged.
                continue;
            }

            // Rows already matching the definition are skipped, so they cause no write and no
            // reindex.
            if (row.Title == current.Title && row.Body == current.Body &&
                row.Description == current.Description && row.Language == current.Language)
            {
                continue;
            }

            // Only these four fields are copied. The ID, timestamps and tags stay as stored, so a
            // change to a sample's tag list does not reach existing rows.
            row.Title = current.Title;
            row.Body = current.Body;
            row.Description = current.Description;
            row.Language = current.Language;
            // The row is tracked as modified, and its changes are saved inside the transaction
            // opened below.
            changed.Add(row);
        }

        // Returns without a transaction when every row is edited, already current or absent.
        if (changed.Count == 0)
        {
            // Zero means no rows were rewritten.
            return 0;
        }

        // Opened after the row fields are changed but before SaveChanges, so the content updates,
        // the variable-value deletions and the reindex all commit or roll back together.
        await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // Changing the body can rename or remove placeholders, so each changed row's stored values
        // are checked against its new variable names.
        foreach (Snippet row in changed)
        {
            // 새 본문에 없는 변수의 저장된 값은 지운다
            HashSet<string> names = VariableParser.Parse(row.Body).Variables
                .Select(v => v.Name).ToHashSet(StringComparer.Ordinal);
            // Loads every stored value for this snippet, one query per changed row.
            List<SnippetVariableValue> values = await context.SnippetVariableValues
                .Where(v => v.SnippetId == row.Id).ToListAsync(cancellationToken);
            // Names are compared ordinally. A value whose name no longer appears in the new body
            // is marked for deletion, and values for names still present are kept.
            context.SnippetVariableValues.RemoveRange(values.Where(v => !names.Contains(v.Name)));
        }

        // Writes the refreshed fields and the deletions in a single save before indexing.
        await context.SaveChangesAsync(cancellationToken);

        // Reindexes only the changed rows instead of rebuilding the whole index as SeedAsync does.
        foreach (Snippet row in changed)
        {
            // Runs after SaveChanges, on the same context and transaction, so the index reflects
            // the saved title, body and description.
            await FtsIndexer.IndexAsync(context, row, cancellationToken);
        }

        // Commits the content updates, the deletions and the reindex together.
        await transaction.CommitAsync(cancellationToken);
        // Returns how many rows were rewritten.
        return changed.Count;
    }

    // 언어 판마다 고정 ID가 다르다 — 샘플 번호와 언어로 정해진다
    private static Snippet ToSnippet(Sample sample, AppLanguage language) => new()
    {
        Id = Guid.Parse($"c1191e00-0000-4000-{(language == AppLanguage.English ? 0x8001 : 0x8000):x4}-{sample.Number:D12}"),
        Title = Localize(sample.Title, language),
        Body = Localize(sample.Body, language),
        Description = sample.Description is { } description ? Localize(description, language) : null,
        Language = sample.Language,
        CreatedAt = SeededAt,
        UpdatedAt = SeededAt,
    };

    /// <summary>
    /// 시드로 저장한 항목의 UpdatedAt — 샘플이 「건드리지 않은 상태」인지 판단하는 기준.
    /// 사용자의 저장 시각과 겹치지 않는 값이어야 한다.
    /// </summary>
    public static DateTime SeededAt { get; } = new(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // 제목·본문·설명만 언어 튜플로 들어가 있다
    internal static string Localize((string Ko, string En) text, AppLanguage language) =>
        language == AppLanguage.English ? text.En : text.Ko;

    /// <summary>
    /// Each sample's Number feeds its fixed ID, so numbers must stay unique and must not change or
    /// be reused. Only entries from TopUpFrom upward are added to a store that already has
    /// snippets. Placeholders in double braces in the bodies are what VariableParser reads during a
    /// refresh.
    /// </summary>
    private static readonly Sample[] Samples =
    [
        new Sample(1, "powershell", ("포트를 사용 중인 프로세스 찾기", "Find the process using a port"),
            ("Get-NetTCPConnection -LocalPort {{포트}} | Select-Object OwningProcess",
             "Get-NetTCPConnection -LocalPort {{port}} | Select-Object OwningProcess"),
            ("OwningProcess 값으로 Get-Process -Id 를 이어서 조회한다.",
             "Pass the OwningProcess value to Get-Process -Id to see the process."), ["powershell", "network"]),

        new Sample(2, "powershell", ("IIS 앱풀 재시작", "Restart an IIS app pool"),
            ("Restart-WebAppPool -Name \"{{앱풀}}\"", "Restart-WebAppPool -Name \"{{app-pool}}\""),
            ("WebAdministration 모듈 필요, 관리자 권한으로 실행",
             "Requires the WebAdministration module; run as administrator."), ["powershell", "iis"]),

        new Sample(3, "powershell", ("파일 끝부분 실시간 보기", "Follow the end of a file"),
            ("Get-Content -Path \"{{경로}}\" -Wait -Tail {{줄수:50}}",
             "Get-Content -Path \"{{path}}\" -Wait -Tail {{lines:50}}"),
            ("tail -f 와 같은 용도", "Same as tail -f."), ["powershell", "log"]),

        new Sample(4, "docker", ("도커 컨테이너 로그 보기", "Follow Docker container logs"),
            ("docker logs -f --tail {{줄수:100}} {{컨테이너}}", "docker logs -f --tail {{lines:100}} {{container}}"),
            null, ["docker", "log"]),

        new Sample(5, "docker", ("도커 컨테이너 셸 접속", "Open a shell in a Docker container"),
            ("docker exec -it {{컨테이너}} /bin/bash", "docker exec -it {{container}} /bin/bash"),
            ("bash가 없는 이미지는 /bin/sh", "Use /bin/sh if the image has no bash."), ["docker"]),

        new Sample(6, "docker", ("도커 안 쓰는 리소스 정리", "Clean up unused Docker resources"),
            ("docker system prune -f", "docker system prune -f"),
            ("중지된 컨테이너, 사용하지 않는 네트워크, dangling 이미지, 빌드 캐시 삭제",
             "Removes stopped containers, unused networks, dangling images and build cache."), ["docker", "cleanup"]),

        new Sample(7, "sql", ("MySQL 테이블 크기 조회", "MySQL table sizes"),
            ("""
             SELECT table_name AS `테이블`,
                    ROUND((data_length + index_length) / 1024 / 1024, 2) AS `크기(MB)`
             FROM information_schema.tables
             WHERE table_schema = '{{데이터베이스}}'
             ORDER BY (data_length + index_length) DESC;
             """,
             """
             SELECT table_name AS `table`,
                    ROUND((data_length + index_length) / 1024 / 1024, 2) AS `size_mb`
             FROM information_schema.tables
             WHERE table_schema = '{{database}}'
             ORDER BY (data_length + index_length) DESC;
             """), null, ["mysql", "sql"]),

        new Sample(8, "sql", ("MySQL 실행 중인 쿼리 보기", "Show running MySQL queries"),
            ("SHOW FULL PROCESSLIST;", "SHOW FULL PROCESSLIST;"),
            ("오래 걸리는 쿼리는 KILL {Id}; 로 종료", "Stop a long-running query with KILL {Id};"), ["mysql", "sql"]),

        new Sample(9, "git", ("Git 마지막 커밋 수정 (메시지 유지)", "Amend the last Git commit (keep message)"),
            ("git commit --amend --no-edit", "git commit --amend --no-edit"),
            ("스테이징한 변경을 직전 커밋에 합친다. 이미 푸시했다면 주의",
             "Adds staged changes to the previous commit. Be careful if it was already pushed."), ["git"]),

        new Sample(10, "git", ("Git 커밋 그래프 보기", "Show the Git commit graph"),
            ("git log --oneline --graph --decorate -n {{개수:20}}",
             "git log --oneline --graph --decorate -n {{count:20}}"), null, ["git", "log"]),

        new Sample(11, "bash", ("디스크 사용량 상위 디렉터리", "Largest directories by disk usage"),
            ("du -sh {{경로:.}}/* | sort -rh | head -n 10", "du -sh {{path:.}}/* | sort -rh | head -n 10"),
            null, ["bash", "linux"]),

        new Sample(12, "powershell", ("환경 변수 값 보기", "Show an environment variable"),
            ("$env:{{변수명:PATH}}", "$env:{{name:PATH}}"),
            ("현재 PowerShell 창의 값을 보여 준다.", "Shows the value in the current PowerShell window."), ["powershell", "env"]),

        new Sample(13, "powershell", ("사용자 환경 변수 영구 설정", "Set a user environment variable permanently"),
            ("$s = Read-Host \"{{변수명}} 값\" -AsSecureString; [Environment]::SetEnvironmentVariable(\"{{변수명}}\", [Net.NetworkCredential]::new('', $s).Password, \"User\"); Remove-Variable s",
             "$s = Read-Host \"{{name}} value\" -AsSecureString; [Environment]::SetEnvironmentVariable(\"{{name}}\", [Net.NetworkCredential]::new('', $s).Password, \"User\"); Remove-Variable s"),
            ("한 줄을 통째로 붙여 넣고 Enter → 값을 묻으면 그때 붙여 넣는다 (화면에 안 보이고 Cliply 에도 저장되지 않음). 새로 여는 터미널부터 적용된다. 모든 사용자에게 적용하려면 \"User\" 를 \"Machine\" 으로 (관리자 권한).",
             "Paste the whole line and press Enter; when asked, paste the value (it isn't shown and Cliply doesn't store it). Takes effect in newly opened terminals. Change \"User\" to \"Machine\" for all users (requires administrator)."), ["powershell", "env"]),

        new Sample(14, "cmd", ("환경 변수 영구 설정 (setx)", "Set an environment variable permanently (setx)"),
            ("setx {{변수명}} \"{{값}}\"", "setx {{name}} \"{{value}}\""),
            ("값이 명령·클립보드·Cliply 입력 기록에 그대로 남으므로 API 키 같은 비밀 값에는 쓰지 말고 '사용자 환경 변수 영구 설정'을 쓴다. 지금 열린 창에는 적용되지 않는다. 값이 1024자에서 잘리므로 PATH 에는 쓰지 않는다.",
             "The value stays in the command, the clipboard and Cliply's remembered input, so don't use it for secrets such as API keys — use 'Set a user environment variable permanently' instead. Doesn't affect the current window. Values are cut at 1024 characters, so don't use it for PATH."), ["cmd", "env"]),

        new Sample(15, "powershell", ("PATH 를 한 줄씩 보기", "List PATH entries one per line"),
            ("$env:PATH -split ';'", "$env:PATH -split ';'"), null, ["powershell", "env"]),

        new Sample(16, "bash", ("환경 변수 설정 (현재 셸)", "Set an environment variable (current shell)"),
            ("read -rsp \"{{변수명}} 값: \" {{변수명}} && echo && export {{변수명}}",
             "read -rsp \"{{name}} value: \" {{name}} && echo && export {{name}}"),
            ("값은 실행할 때 묻는다 (화면에 안 보이고 Cliply 에도 저장되지 않음). 새 셸에서도 쓰려면 ~/.bashrc 에 export 줄을 넣는다.",
             "The value is asked at run time (not shown, not stored by Cliply). To keep it in new shells, add an export line to ~/.bashrc."), ["bash", "env"]),

        new Sample(17, "powershell", ("오늘 날짜를 붙여 파일 백업", "Back up a file with today's date"),
            ("Copy-Item \"{{경로}}\" \"{{경로}}.{{$date:yyyyMMdd}}.bak\"",
             "Copy-Item \"{{path}}\" \"{{path}}.{{$date:yyyyMMdd}}.bak\""),
            ("{{$date:yyyyMMdd}} 는 복사할 때 오늘 날짜로 자동으로 바뀐다.",
             "{{$date:yyyyMMdd}} is replaced with today's date when you copy."), ["powershell", "backup"]),

        new Sample(18, "git", ("오늘 날짜가 들어간 브랜치 만들기", "Create a branch with today's date"),
            ("git switch -c {{이름}}-{{$date:yyyyMMdd}}", "git switch -c {{name}}-{{$date:yyyyMMdd}}"), null, ["git"]),

        new Sample(19, "powershell", ("IIS 사이트를 앱풀에 넣기", "Assign an IIS site to an app pool"),
            ("Import-Module WebAdministration; Set-ItemProperty \"IIS:/Sites/{{사이트}}\" -Name applicationPool -Value \"{{앱풀}}\"",
             "Import-Module WebAdministration; Set-ItemProperty \"IIS:/Sites/{{site}}\" -Name applicationPool -Value \"{{app-pool}}\""),
            ("하위 애플리케이션은 경로를 IIS:/Sites/사이트/앱 으로. 관리자 권한으로 실행",
             "For a sub-application use IIS:/Sites/site/app. Run as administrator."), ["powershell", "iis"]),

        new Sample(20, "cmd", ("IIS 사이트를 앱풀에 넣기 (appcmd)", "Assign an IIS site to an app pool (appcmd)"),
            ("%windir%\\system32\\inetsrv\\appcmd set app \"{{사이트}}/\" /applicationPool:\"{{앱풀}}\"",
             "%windir%\\system32\\inetsrv\\appcmd set app \"{{site}}/\" /applicationPool:\"{{app-pool}}\""),
            ("하위 애플리케이션은 \"사이트/앱\". 관리자 권한 명령 프롬프트에서 실행",
             "For a sub-application use \"site/app\". Run from an administrator command prompt."), ["cmd", "iis"]),

        new Sample(21, "powershell", ("앱풀 환경 변수 추가 (값은 실행할 때 입력)", "Add an app pool environment variable (value asked at run time)"),
            ("$s = Read-Host \"{{변수명}} 값\" -AsSecureString; $v = [Net.NetworkCredential]::new('', $s).Password; & \"$env:windir\\system32\\inetsrv\\appcmd.exe\" set config -section:system.applicationHost/applicationPools \"/+[name='{{앱풀}}'].environmentVariables.[name='{{변수명}}',value='$v']\" /commit:apphost; Remove-Variable s, v",
             "$s = Read-Host \"{{name}} value\" -AsSecureString; $v = [Net.NetworkCredential]::new('', $s).Password; & \"$env:windir\\system32\\inetsrv\\appcmd.exe\" set config -section:system.applicationHost/applicationPools \"/+[name='{{app-pool}}'].environmentVariables.[name='{{name}}',value='$v']\" /commit:apphost; Remove-Variable s, v"),
            ("관리자 PowerShell 에 통째로 붙여 넣고 Enter → 값을 묻으면 그때 키만 붙여 넣는다 (화면에 보이지 않음). 성공하면 Applied configuration changes... 가 나온다. duplicate 오류면 먼저 '앱풀 환경 변수 삭제'. 값에 작은따옴표(')는 쓸 수 없다. 적용하려면 앱풀 재활용.",
             "Paste the whole line into an administrator PowerShell and press Enter; when asked, paste only the key (it isn't shown). Success prints Applied configuration changes.... If you get a duplicate error, run 'Remove an app pool environment variable' first. The value can't contain a single quote ('). Recycle the app pool to apply."), ["powershell", "iis", "env"]),

        new Sample(22, "powershell", ("앱풀 환경 변수 삭제", "Remove an app pool environment variable"),
            ("& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" set config -section:system.applicationHost/applicationPools \"/-[name='{{앱풀}}'].environmentVariables.[name='{{변수명}}']\" /commit:apphost",
             "& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" set config -section:system.applicationHost/applicationPools \"/-[name='{{app-pool}}'].environmentVariables.[name='{{name}}']\" /commit:apphost"),
            ("관리자 PowerShell 에서 실행", "Run in an administrator PowerShell."), ["powershell", "iis", "env"]),

        new Sample(23, "powershell", ("앱풀 환경 변수 목록 (값 가림)", "List app pool environment variables (values hidden)"),
            ("& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" list apppool \"{{앱풀}}\" /config | Select-String \"environmentVariables|<add name\" | ForEach-Object { $_.Line -replace 'value=\"[^\"]*\"', 'value=\"***\"' }",
             "& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" list apppool \"{{app-pool}}\" /config | Select-String \"environmentVariables|<add name\" | ForEach-Object { $_.Line -replace 'value=\"[^\"]*\"', 'value=\"***\"' }"),
            ("이름만 보이고 값은 *** 로 가린다. 화면을 공유해도 키가 드러나지 않는다.", "Shows names only; values are replaced with *** so it is safe to share your screen."), ["powershell", "iis", "env"]),

        new Sample(24, "powershell", ("앱풀 재활용", "Recycle an app pool"),
            ("& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" recycle apppool /apppool.name:\"{{앱풀}}\"",
             "& \"$env:windir\\system32\\inetsrv\\appcmd.exe\" recycle apppool /apppool.name:\"{{app-pool}}\""),
            ("환경 변수를 바꾼 뒤 적용할 때. Restart-WebAppPool 과 같은 효과",
             "Use after changing environment variables. Same effect as Restart-WebAppPool."), ["powershell", "iis"]),
    ];

    /// <summary>
    /// Title, Body and optional Description hold the Korean and English text, while Language is
    /// copied to the snippet as is. A null Description gives a null snippet description, and Tags
    /// hold raw names that are normalized at seed time.
    /// </summary>
    private sealed record Sample(
        int Number,
        string Language,
        (string Ko, string En) Title,
        (string Ko, string En) Body,
        (string Ko, string En)? Description,
        string[] Tags);
}
