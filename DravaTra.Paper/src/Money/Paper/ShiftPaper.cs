using System.Globalization;

namespace DravaTra.Money.Paper;

/// <summary>Dates and times on shift and day papers, in the location's time zone.</summary>
public static class ShiftPaper
{
    /// <summary>The instant in the IANA/Windows zone <paramref name="timeZone"/>; the machine's zone when it is unknown.</summary>
    public static DateTimeOffset InZone(DateTimeOffset at, string? timeZone)
    {
        if (string.IsNullOrWhiteSpace(timeZone)) return at.ToLocalTime();
        try { return TimeZoneInfo.ConvertTime(at, TimeZoneInfo.FindSystemTimeZoneById(timeZone)); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { return at.ToLocalTime(); }
    }

    /// <summary>The day as the culture writes it in full: "14 May 2024", "14 мая 2024 г.".</summary>
    public static string Day(DateTimeOffset at, string? timeZone, CultureInfo culture) =>
        InZone(at, timeZone).ToString(culture.DateTimeFormat.LongDatePattern.Replace("dddd, ", "").Replace("dddd ", ""), culture);

    /// <summary>"HH:mm" in the zone.</summary>
    public static string Time(DateTimeOffset at, string? timeZone) =>
        InZone(at, timeZone).ToString("HH:mm", CultureInfo.InvariantCulture);
}
