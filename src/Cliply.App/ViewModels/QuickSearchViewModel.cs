using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cliply.App.Services;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Microsoft.Extensions.Logging;

namespace Cliply.App.ViewModels;

/// <summary>
/// 스니펫 빠른 검색창의 ViewModel.
/// - 검색(디바운스)·결과 목록·선택 이동·복사·편집·새로 만들기·핀 전환을 맡는다.
/// - 키보드 처리는 화면 코드비하인드에 둔다. 복사 조립은 SnippetCopyService, 핀은 저장소를 재사용한다.
/// </summary>
public partial class QuickSearchViewModel : ObservableObject
{
    private static readonly TimeSpan SearchDebounce = TimeSpan.FromMilliseconds(80);
    private static readonly TimeSpan CopiedDisplayTime = TimeSpan.FromMilliseconds(600);

    private readonly ISearchService _search;
    private readonly ISnippetRepository _repository;
    private readonly SnippetCopyService _copyService;
    private readonly WindowService _windows;
    private readonly IDialogService _dialogs;
    private readonly ILogger<QuickSearchViewModel> _logger;

    private CancellationTokenSource? _searchCts;
    private bool _busy;
    private bool _suppressSearch;

    // "복사됨" 표시 묶음.
    //  - ShowCopiedIndicator: 즉시 복사 뒤 "복사됨"을 잠깐 보여 줄지 여부.
    //  - IsCopiedVisible: "복사됨" 표시 상태. 창을 열 때 숨김.
    public bool ShowCopiedIndicator { get; set; } = true;

    /// <summary>결과 목록. 행 순서가 선택 이동의 기준이다.</summary>
    public ObservableCollection<SnippetListItemViewModel> Results { get; } = new();

    [ObservableProperty]
    private string _queryText = string.Empty;

    // 현재 선택된 행. ViewModel 자신이 소유한다.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private SnippetListItemViewModel? _selectedResult;

    // "복사됨" 표시 상태(창 열 때 숨김).
    [ObservableProperty]
    private bool _isCopiedVisible;

    // 안내 문구(클립보드 잠김·복사 실패·검색 실패).
    [ObservableProperty]
    private string? _message;

    public QuickSearchViewModel(
        ISearchService search,
        ISnippetRepository repository,
        SnippetCopyService copyService,
        WindowService windows,
        IDialogService dialogs,
        ILogger<QuickSearchViewModel> logger)
    {
        _search = search;
        _repository = repository;
        _copyService = copyService;
        _windows = windows;
        _dialogs = dialogs;
        _logger = logger;
    }

    public event Action<bool>? CloseRequested; // 인수: 승인(숨김·복원) 여부
    // 검색창을 닫은 뒤 다른 창으로 포커스를 돌려주기 위한 요청.
    public event Action? RestoreFocusRequested;

    public bool HasSelection => SelectedResult is not null;
    public bool HasNoResults => Results.Count == 0;

    /// <summary>외부(핫키·트레이로 창이 열릴 때) 초기화.</summary>
    public async Task PrepareAsync()
    {
        // Cancels a pending debounced search so it cannot replace the fresh results.
        _searchCts?.Cancel();
        IsCopiedVisible = false;
        Message = null;
        _busy = false; // 즉시 복사·닫기로 _busy가 남은 경우를 되돌림.
        // The flag stops the setter from starting a debounced search, since a direct search
        // follows.
        _suppressSearch = true;
        QueryText = string.Empty;
        _suppressSearch = false;
        await RunSearchAsync(CancellationToken.None);
    }

    /// <summary>결과 목록을 delta칸 옮기며 순환해 선택한다(-1=위, 1=아래).</summary>
    public void MoveSelection(int delta)
    {
        if (Results.Count == 0)
        {
            return;
        }

        var current = SelectedResult is null ? -1 : Results.IndexOf(SelectedResult);
        var count = Results.Count;
        // C# % keeps the dividend's sign, so count is added before the second %. Example: count 5,
        // current 0, delta -1 gives ((-1 % 5) + 5) % 5 = 4, the last row. With no selection,
        // current -1 and delta 1 gives 0.
        var next = ((current + delta) % count + count) % count;
        SelectedResult = Results[next];
    }

    [RelayCommand]
    private void Escape()
    {
        if (!string.IsNullOrEmpty(QueryText))
        {
            QueryText = string.Empty; // 1차 Esc: 검색어 비움
            return;
        }

        CloseRequested?.Invoke(true); // 2차 Esc: 숨김(승인)
    }

    [RelayCommand]
    private async Task CopyAsync()
    {
        // Captured before any await, because a search can replace SelectedResult meanwhile.
        var selected = SelectedResult;
        if (_busy || selected is null)
        {
            return;
        }

        _busy = true;
        try
        {
            // 변수가 있으면 입력창을 거쳐 복사.
            if (SnippetCopyService.HasVariables(selected.Snippet))
            {
                var resolved = await _copyService.CopyAsync(selected.Snippet);
                // This path always closes with false, even when the clipboard is busy. The error
                // therefore goes to a dialog rather than Message.
                CloseRequested?.Invoke(false); // 복사 처리 뒤에 창을 닫음
                RestoreFocusRequested?.Invoke();
                if (resolved == CopyResult.ClipboardBusy)
                {
                    _dialogs.ShowError(Localizer.T("Common.ClipboardBusy"));
                }

                return;
            }

            // 변수가 없으면 즉시 복사·창 닫기.
            var immediate = await _copyService.CopyAsync(selected.Snippet);
            if (immediate == CopyResult.ClipboardBusy)
            {
                Message = Localizer.T("Common.ClipboardBusy"); // 클립보드 잠김 안내(다른 앱이 잡고 있어 복사 못 함)
                return; // 창은 그대로 둠
            }

            // 즉시 복사가 끝나면 "복사됨"을 잠깐 보여 준 뒤 닫음.
            if (ShowCopiedIndicator)
            {
                IsCopiedVisible = true;
                // _busy stays true during the delay, so repeated copy commands are ignored until
                // the window closes.
                await Task.Delay(CopiedDisplayTime);
            }

            CloseRequested?.Invoke(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "복사 실패");
            Message = Localizer.F("Common.CopyFailed", ex.Message);
        }
        finally
        {
            _busy = false;
        }
    }

    [RelayCommand]
    private void Edit()
    {
        if (SelectedResult is not { } selected)
        {
            return;
        }

        CloseRequested?.Invoke(false); // 창을 숨김(승인 아님 — 포커스를 새로 열린 창으로 넘김)
        _windows.EditInManager(selected.Id);
    }

    [RelayCommand]
    private void New()
    {
        // Read before closing, so the query passed on is the one shown when the command ran.
        var query = QueryText;
        CloseRequested?.Invoke(false); // 창을 숨김(승인 아님 — 포커스를 새로 열린 창으로 넘김)
        _windows.CreateInManager(query); // 관리창에서 현재 검색어로 새 스니펫 만들기
    }

    [RelayCommand]
    private async Task TogglePinAsync()
    {
        var item = SelectedResult;
        if (item is null)
        {
            return;
        }

        await _repository.SetPinnedAsync(item.Id, !item.IsPinned);
        // Keeps the toggled row selected after the list is rebuilt.
        await RunSearchAsync(CancellationToken.None, keepSelectionId: item.Id);
    }

    private async Task DebouncedSearchAsync()
    {
        _searchCts?.Cancel();
        // Kept in a local so this call uses its own token after a later keystroke replaces
        // _searchCts.
        var cts = _searchCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(SearchDebounce, cts.Token);
            await RunSearchAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            // 새 입력으로 취소
        }
    }

    // 조회 성공 뒤 ViewModel이 결과 목록·선택을 만든다.
    // 선택은 Id가 같은 행을 새 목록에서 다시 찾고, 없으면 첫 행. 조회 취소는 위로 올림(이전 조회 결과가 덮어쓰지 않게).
    private async Task RunSearchAsync(CancellationToken cancellationToken, Guid? keepSelectionId = null)
    {
        try
        {
            var snippets = await _search.SearchAsync(QueryText, ISearchService.DefaultLimit, cancellationToken);
            // A search cancelled mid-flight must not clear or refill Results.
            cancellationToken.ThrowIfCancellationRequested();

            Results.Clear();
            foreach (var snippet in snippets)
            {
                Results.Add(new SnippetListItemViewModel(snippet));
            }

            // Items are rebuilt, so selection is matched by Id. It falls back to the first row, or
            // null when empty.
            SelectedResult = Results.FirstOrDefault(r => r.Id == keepSelectionId) ?? Results.FirstOrDefault();

            Message = null;
            // HasNoResults is computed, so it needs an explicit notification after Results
            // changes.
            OnPropertyChanged(nameof(HasNoResults));
        }
        catch (OperationCanceledException)
        {
            // Only the debounced path passes a cancellable token, and DebouncedSearchAsync catches
            // this.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "검색 실패");
            Message = Localizer.T("Quick.SearchFailed");
        }
    }

    partial void OnQueryTextChanged(string value)
    {
        // 초기화(PrepareAsync)로 검색어를 바꿀 때는 디바운스 조회를 건너뜀.
        if (_suppressSearch)
        {
            return;
        }

        // Fire-and-forget is allowed here because RunSearchAsync handles its own failures and
        // cancellation is caught in DebouncedSearchAsync.
        _ = DebouncedSearchAsync();
    }
}
