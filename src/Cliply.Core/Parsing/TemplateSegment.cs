/*
 * Segment records that VariableParser produces, plus SnippetTemplate, which builds the list of
 * user-fillable variables from them. Rendering walks the segments in order. Literals are copied,
 * user variables take the supplied value or their default, and system variables are resolved or
 * echoed as typed. System segments never enter Variables.
 */
namespace Cliply.Core.Parsing;

/// <summary>템플릿을 이루는 조각 — 리터럴 또는 변수.</summary>
public abstract record TemplateSegment;

/// <summary>{{변수}} 바깥의 일반 텍스트.</summary>
public sealed record LiteralSegment(string Text) : TemplateSegment;

/// <summary>{{이름}} / {{이름:기본값}} 치환 지점.</summary>
public sealed record VariableSegment(string Name, string? DefaultValue) : TemplateSegment;

/// <summary>{{$시스템}} / {{$env:NAME}} — 확장 시점에 자동으로 채워지는 값.</summary>
public sealed record SystemVariableSegment(string Name, string? Argument, string RawText) : TemplateSegment;

/// <summary>렌더할 수 있는 변수 한 개와 그 기본값.</summary>
public sealed record SnippetVariable(string Name, string? DefaultValue);

/// <summary>파싱된 본문. 변수 입력 다이얼로그와 치환 렌더를 함께 제공.</summary>
public sealed class SnippetTemplate
{
    public SnippetTemplate(IReadOnlyList<TemplateSegment> segments)
    {
        Segments = segments;
        var variables = new List<SnippetVariable>();
        // Names are compared exactly and case-sensitively. The first occurrence fixes the order,
        // and a later default fills in only when the earlier one had none: "{{a}} {{a:x}}" yields
        // one variable a with default x.
        foreach (var segment in segments.OfType<VariableSegment>())
        {
            var existing = variables.FindIndex(v => v.Name == segment.Name);
            if (existing < 0)
                variables.Add(new SnippetVariable(segment.Name, segment.DefaultValue));
            else if (variables[existing].DefaultValue is null && segment.DefaultValue is not null)
                variables[existing] = variables[existing] with { DefaultValue = segment.DefaultValue };
        }
        Variables = variables;
    }

    public IReadOnlyList<TemplateSegment> Segments { get; }
    public IReadOnlyList<SnippetVariable> Variables { get; }
    public bool HasVariables => Variables.Count > 0;
    /// <summary>
    /// System segments are excluded from Variables, so this checks the raw segments instead.
    /// </summary>
    public bool HasSystemVariables => Segments.OfType<SystemVariableSegment>().Any();

    /// <summary>입력값이 없으면 기본값, 기본값도 없으면 빈 문자열.</summary>
    public string Render(
        IReadOnlyDictionary<string, string>? values = null,
        ISystemVariableResolver? systemVariables = null)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var segment in Segments)
        {
            switch (segment)
            {
                case LiteralSegment literal:
                    sb.Append(literal.Text);
                    break;
                // A present key wins even if its value is empty, so "" suppresses the default.
                case VariableSegment variable when values is not null
                    && values.TryGetValue(variable.Name, out var value):
                    sb.Append(value);
                    break;
                case VariableSegment variable:
                    // First cannot miss, because the constructor recorded every variable name. It
                    // uses the merged default, so in the example above both {{a}} occurrences
                    // render as x.
                    sb.Append(Variables.First(v => v.Name == variable.Name).DefaultValue ?? string.Empty);
                    break;
                case SystemVariableSegment system:
                    // With no resolver, or a null result, the original "{{$...}}" text is kept. A
                    // missing argument is passed as an empty string.
                    sb.Append(systemVariables?.Resolve(system.Name, system.Argument ?? string.Empty) ?? system.RawText);
                    break;
            }
        }
        return sb.ToString();
    }
}
