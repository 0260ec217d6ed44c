using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cliply.App.Interop;
using Cliply.App.Services;
using Cliply.Core.Abstractions;
using Cliply.Core.Localization;
using Cliply.Core.Models;
using Microsoft.Extensions.Logging;

namespace Cliply.App.ViewModels;

/// <summary>
/// 설정 창 뷰모델. 단축키/ 시작 시 실행 / 테마 / 언어 / 본문 폰트를 편집한다.
/// 변경은 <see cref="SaveCommand"/>에서만 반영된다.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsService _settings;
    private readonly SettingsApplier _applier;
    private readonly HotkeyManager _hotkeys;
    private readonly IGlobalVariableRepository _globalVariables;
    private readonly ILogger<SettingsViewModel> _logger;

    /// <summary>설정 창을 닫으라는 요청(저장 완료 또는 취소).</summary>
    public event Action? CloseRequested;

    public IReadOnlyList<ThemeOption> ThemeOptions { get; }

    public IReadOnlyList<LanguageOption> LanguageOptions { get; }

    public IReadOnlyList<string> BodyFonts { get; }

    /// <summary>기본 전역 변수 표(저장된 값으로 채운다).</summary>
    public ObservableCollection<GlobalVariableRowViewModel> GlobalVariables { get; } = [];

    private HotkeyGesture _gesture;

    /// <summary>Why the stored variables could not be read into the table; null once they were.</summary>
    private Exception? _variablesLoadError;

    [ObservableProperty]
    private string _hotkeyText;

    [ObservableProperty]
    private string? _hotkeyHint;

    [ObservableProperty]
    private bool _runAtStartup;

    [ObservableProperty]
    private bool _showCopiedIndicator;

    [ObservableProperty]
    private ThemeOption _selectedTheme;

    [ObservableProperty]
    private LanguageOption _selectedLanguage;

    [ObservableProperty]
    private string _bodyFont;

    [ObservableProperty]
    private string? _errorText;

    public SettingsViewModel(
        ISettingsService settings,
        SettingsApplier applier,
        HotkeyManager hotkeys,
        IGlobalVariableRepository globalVariables,
        ILogger<SettingsViewModel> logger)
    {
        _settings = settings;
        _applier = applier;
        _hotkeys = hotkeys;
        _globalVariables = globalVariables;
        _logger = logger;

        ThemeOptions =
        [
            new ThemeOption(ThemeMode.System, Localizer.T("Settings.ThemeSystem")),
            new ThemeOption(ThemeMode.Light, Localizer.T("Settings.ThemeLight")),
            new ThemeOption(ThemeMode.Dark, Localizer.T("Settings.ThemeDark")),
        ];

        LanguageOptions =
        [
            new LanguageOption(LanguageMode.System, Localizer.T("Settings.LanguageSystem")),
            new LanguageOption(LanguageMode.Korean, "한국어"),
            new LanguageOption(LanguageMode.English, "English"),
        ];

        var current = settings.Current;
        _gesture = HotkeyGesture.ParseOrDefault(current.Hotkey);
        _hotkeyText = _gesture.ToString();
        _runAtStartup = current.RunAtStartup;
        _showCopiedIndicator = current.ShowCopiedIndicator;
        // First throws if the stored theme is not one of the three options, so Current.Theme must
        // be System, Light or Dark.
        _selectedTheme = ThemeOptions.First(o => o.Mode == current.Theme);
        // The same holds for language: a mode outside the three options throws here.
        _selectedLanguage = LanguageOptions.First(o => o.Mode == current.Language);

        BodyFonts = ThemeService.AvailableBodyFonts();
        // A saved font that is not in the available list falls back to Consolas.
        _bodyFont = BodyFonts.Contains(current.BodyFont) ? current.BodyFont : AppSettings.DefaultBodyFont;
    }

    /// <summary>저장된 전역 변수를 표에 읽어 넣는다. 창이 열릴 때마다 최신 값으로 맞춘다.</summary>
    public async Task LoadAsync()
    {
        try
        {
            // The table is cleared before reading, so reopening never duplicates rows; if reading
            // fails, the table stays empty and saving leaves the stored variables as they are.
            _variablesLoadError = null;
            GlobalVariables.Clear();
            foreach (var variable in await _globalVariables.GetAllAsync())
                GlobalVariables.Add(new GlobalVariableRowViewModel
                {
                    Name = variable.Name,
                    Value = variable.Value,
                });
        }
        catch (Exception ex)
        {
            _variablesLoadError = ex;
            _logger.LogError(ex, "전역 변수 읽기 실패");
        }
    }

    [RelayCommand]
    private void AddVariable() => GlobalVariables.Add(new GlobalVariableRowViewModel());

    [RelayCommand]
    private void RemoveVariable(GlobalVariableRowViewModel? row)
    {
        if (row is not null)
            GlobalVariables.Remove(row);
    }

    /// <summary>
    /// 단축키 입력 모드에서 키를 받았을 때 호출한다. 수식키만 누른 경우엔 조합이 될 때까지 안내만 띄운다.
    /// </summary>
    public void RecordHotkey(ModifierKeys modifiers, Key key)
    {
        // A bare modifier leaves the pending gesture untouched and only shows a hint.
        if (HotkeyGesture.IsModifierKey(key))
        {
            HotkeyHint = Localizer.T("Settings.HotkeyNeedKey");
            return;
        }

        var gesture = new HotkeyGesture(modifiers, key);
        if (!gesture.IsValid)
        {
            HotkeyHint = Localizer.T("Settings.HotkeyNeedModifier");
            return;
        }

        // Only a valid gesture replaces the pending one, and nothing is registered until save.
        _gesture = gesture;
        HotkeyText = gesture.ToString();
        HotkeyHint = null;
        // A new combination may settle an earlier "in use" error, so the error is reset too.
        ErrorText = null;
    }

    [RelayCommand]
    private void ResetHotkey() =>
        RecordHotkey(HotkeyGesture.Default.Modifiers, HotkeyGesture.Default.Key);

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorText = null;

        // 전역 변수 — 저장 전에 검증해, 단축키 반영 뒤에 실패하는 어중간한 상태를 막는다.
        var variables = GlobalVariables
            .Where(v => !v.IsBlank)
            .Select(v => new KeyValuePair<string, string>(v.Name.Trim(), v.Value))
            .ToList();
        var variableError =
            GlobalVariableValidator.Validate(variables.Select(v => v.Key));
        if (variableError is not null)
        {
            ErrorText = variableError;
            return;
        }

        // Registration is skipped when the gesture is unchanged, so the active combination is not
        // registered again. A later failure registers the previous combination again.
        var previousHotkey = _hotkeys.Current;
        if (_hotkeys.Current != _gesture && !_applier.ApplyHotkey(_gesture))
        {
            ErrorText = Localizer.T("Settings.HotkeyInUse");
            // 등록 실패 시 이전 조합으로 되돌려 표시.
            if (_hotkeys.Current is { } previous)
            {
                _gesture = previous;
                HotkeyText = previous.ToString();
            }

            return;
        }

        // The with-copy keeps every setting this window does not edit.
        var updated = _settings.Current with
        {
            Hotkey = _gesture.ToString(),
            RunAtStartup = RunAtStartup,
            ShowCopiedIndicator = ShowCopiedIndicator,
            Theme = SelectedTheme.Mode,
            Language = SelectedLanguage.Mode,
            BodyFont = BodyFont,
        };

        // This runs after the hotkey is registered, and a failure here returns before anything is
        // persisted.
        if (!_applier.ApplyStartup(updated))
        {
            ErrorText = Localizer.T("Settings.StartupFailed");
            RestoreHotkey(previousHotkey);
            return;
        }

        try
        {
            // Variables are written before settings, so a failure here leaves the saved settings
            // unchanged. A table that could not be read is not written, so its empty rows delete
            // nothing; rows typed into it are reported as not saved.
            if (_variablesLoadError is null)
                await _globalVariables.ReplaceAllAsync(variables);
            else if (variables.Count > 0)
                throw _variablesLoadError;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "전역 변수 저장 실패");
            ErrorText = Localizer.F("Settings.VariablesSaveFailed", ex.Message);
            RestoreHotkey(previousHotkey);
            return;
        }

        try
        {
            await _settings.SaveAsync(updated);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "설정 저장 실패");
            ErrorText = Localizer.F("Settings.SaveFailed", ex.Message);
            RestoreHotkey(previousHotkey);
            return;
        }

        // 테마 변경은 창을 닫은 뒤에도 보이도록 앱 차원에 바로 반영한다(닫기 전에).
        _applier.ApplyAppearance(updated);

        // This is reached only when every step succeeded; each failure returns with ErrorText set
        // and the window open.
        CloseRequested?.Invoke();
    }

    /// <summary>Registers <paramref name="previous"/> again when a failed save had replaced it, so the active hotkey stays the saved one.</summary>
    private void RestoreHotkey(HotkeyGesture? previous)
    {
        if (previous is { } gesture && _hotkeys.Current != gesture)
            _applier.ApplyHotkey(gesture);
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke();
}
