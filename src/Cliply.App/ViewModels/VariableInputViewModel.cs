using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cliply.Core.Localization;

namespace Cliply.App.ViewModels;

/// <summary>변수 입력창 — 변수마다 입력 칸 하나.</summary>
public partial class VariableInputViewModel(IEnumerable<VariableFieldViewModel> fields)
{
    public IList<VariableFieldViewModel> Fields { get; } = fields.ToList();

    /// <summary>창을 닫으라는 요청. 인수: 복사(true) / 취소(false).</summary>
    public event Action<bool>? CloseRequested;

    [RelayCommand]
    private void Copy() => CloseRequested?.Invoke(true);

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(false);
}

/// <summary>입력 칸 하나 — 변수 이름, 입력값, 기본값.</summary>
public partial class VariableFieldViewModel(string name, string value, string? defaultValue) : ObservableObject
{
    public string Name { get; } = name;

    public string? DefaultValue { get; } = defaultValue;

    /// <summary>"기본값: …" 안내. 기본값이 없으면 null.</summary>
    public string? DefaultText => DefaultValue is { Length: > 0 } text ? Localizer.F("Variable.Default", text) : null;

    [ObservableProperty]
    private string _value = value;
}
