using CommunityToolkit.Mvvm.ComponentModel;
using Cliply.Core.Models;

namespace Cliply.App.ViewModels;

/// <summary>
/// 테마 목록 항목 — 화면에는 Label이 표시됨.
/// </summary>
public sealed record ThemeOption(ThemeMode Mode, string Label)
{
    /// <summary>
    /// Lists that show the record without a template display Label instead of the record's
    /// generated text.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// 언어 목록 항목 — 화면에는 Label이 표시됨.
/// </summary>
public sealed record LanguageOption(LanguageMode Mode, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// 전역 변수 목록 행(이름·값) — 빈 행(이름/값 모두 비어 있음) 포함.
/// </summary>
public partial class GlobalVariableRowViewModel : ObservableObject
{
    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// For IsBlank, a whitespace-only Name counts as blank, but a whitespace-only Value does not.
    /// </summary>
    [ObservableProperty]
    private string _value = string.Empty;

    /// <summary>이름·값이 모두 비어 있는 행.</summary>
    public bool IsBlank => string.IsNullOrWhiteSpace(Name) && string.IsNullOrEmpty(Value);
}
