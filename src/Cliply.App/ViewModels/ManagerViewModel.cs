/*
 * Runs a manager window that shows a searchable list of snippets beside an edit form.
 * ReloadListAsync fetches either every snippet or a search result, replaces Items, and reselects
 * the row of the snippet being edited. LoadEditor and ClearEditor fill the form and then record a
 * snapshot of it. After each edit a fresh snapshot is compared with that one to set IsDirty, which
 * in turn enables Save. Every move away from the form (choosing another row, creating, editing by
 * id, importing) first passes through ConfirmLeaveAsync. The _loadingEditor and _reloadingList
 * flags mute dirty tracking and selection handling while the code itself is rewriting the form or
 * the list.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cliply.App.Services;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Microsoft.Extensions.Logging;

namespace Cliply.App.ViewModels;

/// <summary>관리창 — 검색 목록 + 편집 폼.</summary>
public partial class ManagerViewModel : ObservableObject
{
    /// <summary>
    /// Each keystroke in the search box restarts this delay, so only the last change within 150 ms
    /// causes a reload.
    /// </summary>
    private static readonly TimeSpan SearchDebounce = TimeSpan.FromMilliseconds(150);
    /// <summary>
    /// The cap applies only to search results; an empty search goes through GetAllAsync, which
    /// takes no limit here.
    /// </summary>
    private const int SearchLimit = 1000; // 관리창은 '모든 항목' — LIMIT 30은 트레이에만

    private readonly ISnippetRepository _repository;
    private readonly ISearchService _search;
    private readonly SnippetCopyService _copyService;
    private readonly IDialogService _dialogs;
    private readonly IImportExportService _importExport;
    private readonly ILogger<ManagerViewModel> _logger;

    private SnippetListItemViewModel? _selectedItem;
    /// <summary>
    /// While true, UpdateDirty returns at once, so a bulk rewrite of the form does not mark it
    /// dirty field by field.
    /// </summary>
    private bool _loadingEditor;
    /// <summary>
    /// While true, the SelectedItem setter ignores writes, so selection changes that arrive while
    /// Items is cleared and refilled do not start SelectAsync or a leave prompt.
    /// </summary>
    private bool _reloadingList;
    /// <summary>
    /// The form state as it was last loaded, saved or cleared. It is the baseline for IsDirty and
    /// the target that DiscardChanges restores.
    /// </summary>
    private EditorSnapshot _snapshot = EditorSnapshot.Empty;
    /// <summary>
    /// Kept so the info line can be rebuilt when the UI language changes.
    /// </summary>
    private Snippet? _infoSnippet;
    /// <summary>
    /// Holds the source for the newest pending search delay. The next keystroke cancels it and
    /// replaces it.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Holds the source for the newest status-clear timer. The next ShowStatus call cancels it and
    /// replaces it.
    /// </summary>
    private CancellationTokenSource? _statusCts;

    public ManagerViewModel(
        ISnippetRepository repository,
        ISearchService search,
        SnippetCopyService copyService,
        IDialogService dialogs,
        IImportExportService importExport,
        ILogger<ManagerViewModel> logger)
    {
        _repository = repository;
        _search = search;
        _copyService = copyService;
        _dialogs = dialogs;
        _importExport = importExport;
        _logger = logger;

        // Tag chips live in a collection rather than a property, so dirty tracking for them comes
        // through CollectionChanged.
        EditorTags.CollectionChanged += OnEditorTagsChanged;
        Localizer.LanguageChanged += OnUiLanguageChanged;
    }

    /// <summary>윈도우가 포커스를 줄 컨트롤 식별자("Search" | "Title" | "Body").</summary>
    public event Action<string>? FocusRequested;

    public ObservableCollection<SnippetListItemViewModel> Items { get; } = [];
    public ObservableCollection<string> AllTags { get; } = [];
    public ObservableCollection<string> EditorTags { get; } = [];
    public IReadOnlyList<string> Languages => SnippetLanguages.Known;

    /// <summary>
    /// Null means the form holds a new, unsaved snippet. A change here refreshes IsExisting, the
    /// header and whether Delete can run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsExisting), nameof(EditorHeader))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private Guid? _editingId;

    [ObservableProperty]
    private bool _isPinned;

    [ObservableProperty] private string? _titleError;
    [ObservableProperty] private string? _bodyError;

    /// <summary>
    /// A change here refreshes the header's star and whether Save can run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditorHeader))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isDirty;

    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _language = SnippetLanguages.Default;
    [ObservableProperty] private string _body = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _tagInput = string.Empty;
    [ObservableProperty] private string? _infoText;
    [ObservableProperty] private string? _statusText;
    [ObservableProperty] private int _totalCount;

    public bool IsExisting => EditingId is not null;
    /// <summary>
    /// For example, an existing snippet with unsaved edits shows the "Manager.HeaderEdit" text
    /// followed by " *".
    /// </summary>
    public string EditorHeader => Localizer.T(IsExisting ? "Manager.HeaderEdit" : "Manager.HeaderNew")
        + (IsDirty ? " *" : string.Empty);

    /// <summary>관리창에서 선택을 바꿀 때 호출됨. 편집 중이면 먼저 저장/폐기를 묻는다.</summary>
    public SnippetListItemViewModel? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // _selectedItem is not set here. SelectAsync is started without being awaited and
            // changes the selection only after the leave check passes.
            if (_reloadingList || ReferenceEquals(value, _selectedItem)) return;
            _ = SelectAsync(value);
        }
    }

    // --- 공개 동작 ---

    /// <summary>창을 열 때(또는 새로고침) 목록·태그를 다시 읽는다.</summary>
    public async Task RefreshAsync()
    {
        await ReloadListAsync();
        await ReloadTagsAsync();
        // Focus moves to search only when the form is a blank, unchanged new snippet, so a refresh
        // does not pull focus away from an edit in progress.
        if (!IsExisting && !IsDirty) FocusRequested?.Invoke("Search");
    }

    /// <summary>외부에서 특정 스니펫을 편집 상태로 연다(히스토리→편집).</summary>
    public async Task EditAsync(Guid id)
    {
        if (!await ConfirmLeaveAsync()) return;

        // Clearing the search makes the target appear in the full list. The change also schedules
        // a debounced reload on top of the direct one below.
        SearchText = string.Empty;
        await ReloadListAsync();
        var snippet = await _repository.GetAsync(id);
        // If the id is not found, the method stops after the reload and the form keeps whatever
        // the leave check left in it.
        if (snippet is null) return;

        LoadEditor(snippet);
        // If no row carries this id, the selection becomes null while the form still shows the
        // snippet.
        SetSelectedSilently(Items.FirstOrDefault(i => i.Id == id));
        FocusRequested?.Invoke("Title");
    }

    public async Task CreateNewAsync(string? title)
    {
        if (!await ConfirmLeaveAsync()) return;

        SetSelectedSilently(null);
        // ClearEditor sets the title after taking its snapshot, so a non-empty title here makes
        // the form dirty straight away.
        ClearEditor(title?.Trim() ?? string.Empty);
        FocusRequested?.Invoke("Title");
    }

    /// <summary>다른 대상으로 옮기기 전 미저장 변경 확인. 진행해도 되면 true.</summary>
    public async Task<bool> ConfirmLeaveAsync()
    {
        // Tag text that was typed but not yet committed becomes a chip first, so it counts toward
        // IsDirty and is included in a save.
        CommitTagInput();
        if (!IsDirty) return true;

        // Null means cancel. Choosing save returns false when validation or the repository fails,
        // which keeps the user on the current form.
        var answer = _dialogs.AskSaveChanges(Localizer.T("Manager.AskSave"));
        return answer switch
        {
            true => await SaveCoreAsync(),
            false => DiscardChanges(),
            _ => false // 취소
        };
    }

    // --- 명령 ---

    [RelayCommand]
    private async Task NewAsync() => await CreateNewAsync(null);

    [RelayCommand(CanExecute = nameof(IsDirty))]
    private async Task SaveAsync() => await SaveCoreAsync();

    [RelayCommand(CanExecute = nameof(IsExisting))]
    private async Task DeleteAsync()
    {
        if (EditingId is not { } id) return;
        // The prompt uses the snapshot's title, which is the last saved title, not any unsaved
        // edit.
        if (!_dialogs.Confirm(Localizer.F("Manager.ConfirmDelete", _snapshot.Title))) return;

        try
        {
            await _repository.DeleteAsync(id);
            // The form is cleared before the list reload, so ReloadListAsync finds no EditingId
            // and leaves nothing selected.
            SetSelectedSilently(null);
            ClearEditor(string.Empty);
            await ReloadListAsync();
            await ReloadTagsAsync();
            ShowStatus(Localizer.T("Manager.Deleted"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "스니펫 삭제 실패");
            _dialogs.ShowError(Localizer.F("Manager.DeleteFailed", ex.Message));
        }
    }

    [RelayCommand]
    private async Task CopyAsync()
    {
        // The copy uses the Snippet held by the selected row, which was read when the list was
        // last loaded.
        if (SelectedItem is not { } item) return;
        switch (await _copyService.CopyAsync(item.Snippet))
        {
            case CopyResult.Copied:
                ShowStatus(Localizer.F("Manager.Copied", item.Title));
                // After a copy the list is read again. If the copied snippet is open in the form,
                // its info line is refreshed from the repository. Results other than the two
                // handled here do nothing.
                await ReloadListAsync();
                if (EditingId == item.Id && await _repository.GetAsync(item.Id) is { } updated)
                    SetInfo(updated);
                break;
            case CopyResult.ClipboardBusy:
                _dialogs.ShowError(Localizer.T("Common.ClipboardBusy"));
                break;
        }
    }

    [RelayCommand]
    private async Task TogglePinAsync()
    {
        if (EditingId is not { } id)
        {
            // For a snippet that has never been saved, only the form flag flips. This makes the
            // form dirty, and the pin is stored on Save.
            IsPinned = !IsPinned;
            return;
        }
        var pinned = !IsPinned;
        // For an existing snippet the pin is written immediately.
        await _repository.SetPinnedAsync(id, pinned);
        // The flag is set while loading is on, and the snapshot is then updated, so the pin does
        // not count as an unsaved edit. UpdateDirty then recomputes IsDirty for any other pending
        // edits.
        _loadingEditor = true;
        IsPinned = pinned;
        _loadingEditor = false;
        _snapshot = _snapshot with { IsPinned = pinned };
        UpdateDirty();
        await ReloadListAsync();
        ShowStatus(Localizer.T(pinned ? "Manager.Pinned" : "Manager.Unpinned"));
    }

    private static string JsonFileFilter => Localizer.T("Manager.JsonFilter");

    [RelayCommand]
    private async Task ExportAsync()
    {
        // The suggested file name carries the local date. A null path means the dialog was
        // cancelled.
        var path = _dialogs.PickSaveFile(JsonFileFilter, $"cliply-export-{DateTime.Now:yyyyMMdd}.json");
        if (path is null) return;
        try
        {
            // File.Create overwrites an existing file at the chosen path.
            await using var stream = File.Create(path);
            var result = await _importExport.ExportAsync(stream);
            _dialogs.ShowInfo(Localizer.F("Manager.Exported", result.Snippets, result.Variables, path));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "내보내기 실패");
            _dialogs.ShowError(Localizer.F("Manager.ExportFailed", ex.Message));
        }
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        // The check runs before importing because the import reloads the form from the database,
        // which would drop unsaved edits.
        if (!await ConfirmLeaveAsync()) return;

        var path = _dialogs.PickOpenFile(JsonFileFilter);
        if (path is null) return;
        try
        {
            await using var stream = File.OpenRead(path);
            var result = await _importExport.ImportAsync(stream);
            await ReloadAfterImportAsync();
            _dialogs.ShowInfo(Localizer.F("Manager.Imported",
                result.Added, result.Updated, result.Skipped, result.VariablesImported, result.BackupPath));
        }
        catch (InvalidDataException ex)
        {
            // Invalid data is only shown to the user. Any other failure is also logged.
            _dialogs.ShowError(Localizer.F("Manager.ImportFailed", ex.Message));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "가져오기 실패");
            _dialogs.ShowError(Localizer.F("Manager.ImportFailed", ex.Message));
        }
    }

    private async Task ReloadAfterImportAsync()
    {
        // 병합/교체로 항목이 같은 Id로 바뀌었을 수 있으니 편집 폼도 DB 기준으로 다시 읽는다.
        if (EditingId is { } id && await _repository.GetAsync(id) is { } snippet)
            LoadEditor(snippet);
        else
            ClearEditor(string.Empty);

        // If the edited snippet no longer exists after the import, the form has already been
        // cleared and nothing is reselected.
        await ReloadListAsync();
        await ReloadTagsAsync();
    }

    [RelayCommand]
    private void AddTag(string? text)
    {
        // A null argument falls back to TagInput. The text is split on commas and normalized, and
        // a tag already present as a chip is skipped. TagInput is cleared even when nothing was
        // added.
        foreach (var tag in TagNameNormalizer.NormalizeAll((text ?? TagInput).Split(',')))
        {
            if (!EditorTags.Contains(tag))
                EditorTags.Add(tag);
        }
        TagInput = string.Empty;
    }

    [RelayCommand]
    private void RemoveTag(string? name)
    {
        if (name is not null) EditorTags.Remove(name);
    }

    /// <summary>커스텀 태그 텍스트박스에서 Backspace: 비어 있으면 마지막 칩 제거.</summary>
    public void RemoveLastTag()
    {
        // Removing a chip from the collection triggers UpdateDirty through CollectionChanged.
        if (EditorTags.Count > 0) EditorTags.RemoveAt(EditorTags.Count - 1);
    }

    private void OnEditorTagsChanged(object? sender, NotifyCollectionChangedEventArgs e) => UpdateDirty();

    partial void OnSearchTextChanged(string value) => _ = DebouncedReloadAsync();
    /// <summary>
    /// Editing a field clears that field's validation error before dirty state is recomputed.
    /// </summary>
    partial void OnTitleChanged(string value) { TitleError = null; UpdateDirty(); }
    partial void OnLanguageChanged(string value) => UpdateDirty();
    partial void OnBodyChanged(string value) { BodyError = null; UpdateDirty(); }
    partial void OnDescriptionChanged(string value) => UpdateDirty();
    partial void OnIsPinnedChanged(bool value) => UpdateDirty();

    // --- 내부 ---

    /// <summary>이탈 확인을 거쳐 선택 변경. SelectedItem setter와 셸에서 공용으로 쓴다.</summary>
    public async Task SelectAsync(SnippetListItemViewModel? item)
    {
        if (ReferenceEquals(item, _selectedItem)) return;
        // On cancel, raising PropertyChanged without changing _selectedItem makes the bound list
        // read back the old selection.
        if (!await ConfirmLeaveAsync())
        {
            OnPropertyChanged(nameof(SelectedItem)); // 목록 하이라이트를 원래 스니펫으로 되돌림
            return;
        }

        // Saving in the prompt rebuilds Items, so the same snippet's row is taken from the new list.
        if (item is { Id: var id }) item = Items.FirstOrDefault(i => i.Id == id) ?? item;
        SetSelectedSilently(item);
        if (item is null)
        {
            ClearEditor(string.Empty);
            return;
        }

        // The snippet is read fresh from the repository. If it is gone, the copy held by the list
        // row is used.
        var snippet = await _repository.GetAsync(item.Id) ?? item.Snippet;
        LoadEditor(snippet);
    }

    /// <summary>
    /// This bypasses the setter, so no leave prompt runs, but bindings are still notified.
    /// </summary>
    private void SetSelectedSilently(SnippetListItemViewModel? item)
    {
        _selectedItem = item;
        OnPropertyChanged(nameof(SelectedItem));
    }

    private async Task<bool> SaveCoreAsync()
    {
        CommitTagInput();
        // A new snippet is sent with Guid.Empty. LoadEditor(saved) then sets EditingId from
        // whatever the repository returns.
        var snippet = new Snippet
        {
            Id = EditingId ?? Guid.Empty,
            Title = Title,
            Body = Body,
            Description = Description,
            Language = Language,
            IsPinned = IsPinned
        };

        // Errors are keyed by property name, and any error blocks the save. Focus goes to Title
        // when it has an error, otherwise to Body.
        var errors = SnippetValidator.Validate(snippet);
        TitleError = errors.GetValueOrDefault(nameof(Snippet.Title));
        BodyError = errors.GetValueOrDefault(nameof(Snippet.Body));
        if (errors.Count > 0)
        {
            FocusRequested?.Invoke(TitleError is not null ? "Title" : "Body");
            return false;
        }

        try
        {
            // Tags are passed as a copy of the chips, separate from the snippet.
            var saved = await _repository.SaveAsync(snippet, [.. EditorTags]);
            // Loading the saved snippet resets the snapshot, so IsDirty becomes false. The list
            // reload after it reselects the row by EditingId.
            LoadEditor(saved);
            await ReloadListAsync();
            await ReloadTagsAsync();
            ShowStatus(Localizer.T("Manager.Saved"));
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "스니펫 저장 실패");
            _dialogs.ShowError(Localizer.F("Manager.SaveFailed", ex.Message));
            return false;
        }
    }

    /// <summary>편집 화면을 마지막으로 열었던(저장된) 상태로 되돌린다.</summary>
    private bool DiscardChanges()
    {
        // Fields are restored with tracking muted and IsDirty is recomputed once. The method
        // returns true so ConfirmLeaveAsync lets the move go ahead.
        _loadingEditor = true;
        try
        {
            Title = _snapshot.Title;
            Language = _snapshot.Language;
            Body = _snapshot.Body;
            Description = _snapshot.Description;
            IsPinned = _snapshot.IsPinned;
            EditorTags.Clear();
            foreach (var tag in _snapshot.Tags) EditorTags.Add(tag);
        }
        finally { _loadingEditor = false; }
        TitleError = BodyError = null;
        UpdateDirty();
        return true;
    }

    private void LoadEditor(Snippet snippet)
    {
        _loadingEditor = true;
        try
        {
            EditingId = snippet.Id;
            Title = snippet.Title;
            Language = snippet.Language;
            Body = snippet.Body;
            // A null description becomes empty. Tags are sorted ordinally, so a snippet stored
            // with ["b","a"] loads as ["a","b"].
            Description = snippet.Description ?? string.Empty;
            IsPinned = snippet.IsPinned;
            TagInput = string.Empty;
            EditorTags.Clear();
            foreach (var tag in snippet.Tags.Select(t => t.Name).Order(StringComparer.Ordinal))
                EditorTags.Add(tag);
        }
        finally { _loadingEditor = false; }

        TitleError = BodyError = null;
        SetInfo(snippet);
        // The snapshot is taken after loading, so the form starts clean.
        _snapshot = CaptureSnapshot();
        UpdateDirty();
    }

    private void ClearEditor(string title)
    {
        _loadingEditor = true;
        try
        {
            EditingId = null;
            Title = string.Empty;
            Language = SnippetLanguages.Default;
            Body = string.Empty;
            Description = string.Empty;
            IsPinned = false;
            TagInput = string.Empty;
            EditorTags.Clear();
        }
        finally { _loadingEditor = false; }

        TitleError = BodyError = null;
        SetInfo(null);
        // The snapshot is taken with an empty title, and the title is set afterward with tracking
        // on. ClearEditor("Foo") therefore leaves the form dirty, while ClearEditor("") leaves it
        // clean.
        _snapshot = CaptureSnapshot();
        Title = title;
        UpdateDirty();
    }

    private void CommitTagInput()
    {
        if (!string.IsNullOrWhiteSpace(TagInput)) AddTag(TagInput);
    }

    /// <summary>
    /// Language is normalized and Description trimmed, so a change to trailing spaces in the
    /// description alone is not dirty. Title and Body are compared exactly. Tags are copied, so
    /// later chip edits do not change a stored snapshot.
    /// </summary>
    private EditorSnapshot CaptureSnapshot() => new(
        Title: Title,
        Language: SnippetLanguages.Normalize(Language),
        Body: Body,
        Description: Description.Trim(),
        IsPinned: IsPinned,
        Tags: [.. EditorTags]);

    private void UpdateDirty()
    {
        if (_loadingEditor) return;
        IsDirty = !CaptureSnapshot().SameAs(_snapshot);
    }

    private async Task DebouncedReloadAsync()
    {
        // The previous delay is cancelled, and its run ends quietly in the catch below.
        _searchCts?.Cancel();
        var cts = _searchCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(SearchDebounce, cts.Token);
            await ReloadListAsync(cts.Token);
        }
        catch (OperationCanceledException) { }
    }

    private async Task ReloadListAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<Snippet> snippets;
        try
        {
            // A blank search lists everything, while any other text is searched with the cap.
            // TotalCount is always the count of all snippets, whatever the search.
            snippets = string.IsNullOrWhiteSpace(SearchText)
                ? await _repository.GetAllAsync(cancellationToken)
                : await _search.SearchAsync(SearchText, SearchLimit, cancellationToken);
            TotalCount = await _repository.CountAsync(cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.LogError(ex, "목록 조회 실패");
            ShowStatus(Localizer.T("Manager.LoadFailed"));
            return;
        }

        // This is checked again after the awaits, so a search that has been superseded cannot
        // overwrite newer results.
        cancellationToken.ThrowIfCancellationRequested();

        _reloadingList = true;
        try
        {
            Items.Clear();
            foreach (var snippet in snippets) Items.Add(new SnippetListItemViewModel(snippet));
        }
        finally { _reloadingList = false; }

        // The selection follows EditingId rather than the previously selected row. It is null for
        // a new snippet or when that snippet is not among the results.
        SetSelectedSilently(EditingId is { } editing ? Items.FirstOrDefault(i => i.Id == editing) : null);
    }

    private async Task ReloadTagsAsync()
    {
        var names = await _repository.GetTagNamesAsync();
        AllTags.Clear();
        foreach (var name in names) AllTags.Add(name);
    }

    private void ShowStatus(string message)
    {
        // Each message cancels the previous clear timer, so the text stays for 3 seconds after the
        // latest call. The clear runs on the captured context, and only if the delay completes.
        _statusCts?.Cancel();
        var cts = _statusCts = new CancellationTokenSource();
        StatusText = message;
        _ = Task.Delay(TimeSpan.FromSeconds(3), cts.Token).ContinueWith(_ => StatusText = null,
            cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void SetInfo(Snippet? snippet)
    {
        _infoSnippet = snippet;
        InfoText = snippet is null ? null : BuildInfoText(snippet);
    }

    private void OnUiLanguageChanged()
    {
        OnPropertyChanged(nameof(EditorHeader));
        SetInfo(_infoSnippet);
        // The list is rebuilt without being awaited. A failure there is shown as a status message.
        _ = ReloadListAsync();
    }

    private static string BuildInfoText(Snippet snippet)
    {
        // Stored times are treated as UTC and shown in local time.
        static string Local(DateTime utc) => utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

        var parts = new List<string>
        {
            Localizer.F("Manager.InfoCreated", Local(snippet.CreatedAt)),
            Localizer.F("Manager.InfoUpdated", Local(snippet.UpdatedAt))
        };
        // For example, a snippet never used and with no LastUsedAt yields three parts: created,
        // updated and never used.
        parts.Add(snippet.UseCount > 0
            ? Localizer.F("Manager.InfoUsed", snippet.UseCount)
            : Localizer.T("Manager.InfoNeverUsed"));
        if (snippet.LastUsedAt is { } last)
            parts.Add(Localizer.F("Manager.InfoLastUsed", Local(last)));
        return string.Join("  ·  ", parts);
    }

    /// <summary>
    /// SameAs is used instead of record equality because record equality would compare the Tags
    /// lists by reference. SequenceEqual also makes tag order matter.
    /// </summary>
    private sealed record EditorSnapshot(
        string Title,
        string Language,
        string Body,
        string Description,
        bool IsPinned,
        IReadOnlyList<string> Tags)
    {
        /// <summary>
        /// This is the baseline before anything has been loaded into the form.
        /// </summary>
        public static EditorSnapshot Empty { get; } = new(string.Empty, SnippetLanguages.Default, string.Empty,
            string.Empty, false, []);

        public bool SameAs(EditorSnapshot other) =>
            Title == other.Title && Language == other.Language && Body == other.Body &&
            Description == other.Description && IsPinned == other.IsPinned && Tags.SequenceEqual(other.Tags);
    }
}
