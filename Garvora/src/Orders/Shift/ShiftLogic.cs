using System.Globalization;

namespace Garvora.Orders.Shift;

/// <summary>Time rules of shifts and the time clock: the location's zone and clock times in it.</summary>
public static class ShiftLogic
{
    /// <summary>The zone of an IANA or Windows id; the fallback when the id is empty or unknown.</summary>
    public static TimeZoneInfo ZoneOf(string? timezoneId, TimeZoneInfo fallback)
    {
        if (string.IsNullOrWhiteSpace(timezoneId)) return fallback;
        try { return TimeZoneInfo.FindSystemTimeZoneById(timezoneId.Trim()); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { return fallback; }
    }

    /// <summary>The moment as wall time in the zone.</summary>
    public static DateTimeOffset InZone(DateTimeOffset at, TimeZoneInfo zone) => TimeZoneInfo.ConvertTime(at, zone);

    /// <summary>"HH:mm" of the moment in the zone.</summary>
    public static string ClockTime(DateTimeOffset at, TimeZoneInfo zone) =>
        InZone(at, zone).ToString("HH:mm", CultureInfo.InvariantCulture);
}
