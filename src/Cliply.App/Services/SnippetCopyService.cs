using Cliply.App.ViewModels;
using Cliply.App.Views;
using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Cliply.Core.Parsing;
using Cliply.Core.Services;

namespace Cliply.App.Services;

/// <summary>스니펫 복사의 결과.</summary>
public enum CopyResult
{
    Copied,
    Cancelled,
    ClipboardBusy
}

/// <summary>
/// 스니펫을 클립보드로 복사합니다. {{변수}}가 있으면 입력창으로 값을 받고, {{$자동}} 값을 채운 뒤
/// 사용 기록과 입력값을 저장합니다.
/// </summary>
public sealed class SnippetCopyService(
    ISnippetRepository repository,
    IGlobalVariableRepository globalVariables,
    IClipboardService clipboard,
    TimeProvider timeProvider)
{
    /// <summary>본문에 입력받을 {{변수}}가 있는지.</summary>
    public static bool HasVariables(Snippet snippet) => VariableParser.Parse(snippet.Body).HasVariables;

    public async Task<CopyResult> CopyAsync(Snippet snippet)
    {
        var template = VariableParser.Parse(snippet.Body);
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        if (template.HasVariables)
        {
            // 이 스니펫에서 마지막으로 입력한 값, 없으면 기본값으로 채워 보여 줍니다.
            var remembered = await repository.GetVariableValuesAsync(snippet.Id);
            var input = new VariableInputViewModel(template.Variables.Select(v => new VariableFieldViewModel(
                v.Name, remembered.GetValueOrDefault(v.Name) ?? v.DefaultValue ?? string.Empty, v.DefaultValue)));
            if (new VariableInputWindow(input).ShowDialog() != true)
            {
                return CopyResult.Cancelled;
            }

            foreach (var field in input.Fields)
            {
                values[field.Name] = field.Value;
            }
        }

        var resolver = new SystemVariableResolver(clipboard, await globalVariables.GetAllAsync(), timeProvider);
        if (!await clipboard.SetTextAsync(template.Render(values, resolver)))
        {
            return CopyResult.ClipboardBusy;
        }

        await repository.RecordUseAsync(snippet.Id);
        await repository.SaveVariableValuesAsync(snippet.Id, values);
        return CopyResult.Copied;
    }
}
