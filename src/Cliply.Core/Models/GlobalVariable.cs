using Cliply.Core.Localization;
using Cliply.Core.Parsing;
using Cliply.Core.Services;

namespace Cliply.Core.Models;

/// <summary>
/// 모든 스니펫에 공통으로 쓰는 전역 변수 — <c>{{CompanyName}}</c>처럼 매번 같은 값을 쓰는 문구용.
/// </summary>
public class GlobalVariable
{
    public const int NameMaxLength = 100;

    public string Name { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public DateTime UpdatedAt { get; set; }
}

/// <summary>전역 변수 목록 안에서의 이름 검사 — 형식·시스템 예약어·중복.</summary>
public static class GlobalVariableValidator
{
    /// <summary>문제가 있으면 사람이 볼 메시지, 없으면 null.</summary>
    public static string? Validate(IEnumerable<string> names)
    {
        // Duplicates are compared ignoring case, so "Name" and "name" clash.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Returns at the first problem, so only one message is ever reported.
        foreach (var raw in names)
        {
            // Names are trimmed before every check.
            var name = raw.Trim();
            // The name must match the placeholder name pattern and be at most 100 characters.
            if (!VariableParser.IsValidName(name) || name.Length > GlobalVariable.NameMaxLength)
                return Localizer.F("Validation.VariableNameInvalid", name);
            if (SystemVariableResolver.BuiltInNames.Contains(name))
                return Localizer.F("Validation.VariableNameReserved", name);
            if (!seen.Add(name))
                return Localizer.F("Validation.VariableNameDuplicate", name);
        }
        return null;
    }
}
