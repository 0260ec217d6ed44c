using System.Globalization;
using Cliply.Core.Abstractions;
using Cliply.Core.Models;
using Cliply.Core.Parsing;

namespace Cliply.Core.Services;

/// <summary>
/// <c>{{$이름}}</c> 자동 값 — 기본 제공 변수(날짜·시각·클립보드·환경 변수 등)와 전역 변수를 채운다.
/// </summary>
public sealed class SystemVariableResolver(
    IClipboardService clipboard,
    IEnumerable<GlobalVariable> globalVariables,
    TimeProvider timeProvider) : ISystemVariableResolver
{
    /// <summary>기본 제공 변수 이름. 전역 변수 이름으로 쓸 수 없으며 대소문자를 구분하지 않는다.</summary>
    public static IReadOnlySet<string> BuiltInNames { get; } = new HashSet<string>(
        ["date", "time", "datetime", "timestamp", "clipboard", "user", "computer", "guid", "env"],
        StringComparer.OrdinalIgnoreCase);

    // 전역 변수는 이름의 대소문자를 무시하고 찾는다(저장소의 NOCASE 유일성과 같은 기준).
    private readonly Dictionary<string, string> _globals = globalVariables
        .DistinctBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public string? Resolve(string name, string argument)
    {
        // 인수가 있으면 .NET 날짜 형식으로 쓴다. 예: {{$date:yyyyMMdd}}
        string Now(string defaultFormat) => timeProvider.GetLocalNow().ToString(
            argument.Length > 0 ? argument : defaultFormat, CultureInfo.InvariantCulture);

        return name switch
        {
            "date" => Now("yyyy-MM-dd"),
            "time" => Now("HH:mm:ss"),
            "datetime" => Now("yyyy-MM-dd HH:mm:ss"),
            "timestamp" => timeProvider.GetUtcNow().ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture),
            "clipboard" => clipboard.GetText(),
            "user" => Environment.UserName,
            "computer" => Environment.MachineName,
            "guid" => Guid.NewGuid().ToString(),
            "env" => argument.Length > 0 ? Environment.GetEnvironmentVariable(argument) : null,
            // 모르는 이름은 null — 자리표시자가 입력한 그대로 남는다.
            _ => _globals.GetValueOrDefault(name)
        };
    }
}
