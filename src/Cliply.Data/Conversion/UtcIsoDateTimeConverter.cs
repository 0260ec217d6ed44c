using System.Globalization;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Cliply.Data.Conversion;

/// <summary>
/// DateTime을 항상 UTC로 간주해 ISO8601(.fffffff) 문자열로 저장합니다.
/// 이 형식은 TEXT 컬럼에서 문자열 정렬 = 시간순 정렬이 성립하므로, 정렬·비교가
/// 인덱스를 탈 수 있습니다.
/// </summary>
public sealed class UtcIsoDateTimeConverter : ValueConverter<DateTime, string>
{
    /// <summary>저장 문자열 포맷.</summary>
    public const string Format = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";

    public UtcIsoDateTimeConverter()
        : base(
            v => ToText(v),
            v => FromText(v))
    {
    }

    /// <summary>
    /// Local values are converted; Unspecified values are relabelled as UTC without shifting. For
    /// example, an Unspecified 09:30 is stored as ...T09:30:00.0000000Z.
    /// </summary>
    public static string ToText(DateTime value)
    {
        var utc = value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };

        // A fixed seven-digit fraction and the invariant culture give every value the same length,
        // so text order equals time order.
        return utc.ToString(Format, CultureInfo.InvariantCulture);
    }

    public static DateTime FromText(string value)
    {
        // 지정자가 없으면 UTC로 간주하고, 결과는 항상 UTC Kind로 돌려줍니다.
        return DateTime.Parse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }
}
