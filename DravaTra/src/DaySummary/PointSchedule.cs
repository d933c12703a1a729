namespace DravaTra.DaySummary;

/// <summary>The time zone a location's schedule and day papers use.</summary>
public static class PointSchedule
{
    private static readonly Dictionary<string, string> ByCountry = new(StringComparer.OrdinalIgnoreCase)
    {
        ["RU"] = "Europe/Moscow", ["BY"] = "Europe/Minsk", ["UA"] = "Europe/Kyiv", ["KZ"] = "Asia/Almaty", ["UZ"] = "Asia/Tashkent",
        ["KG"] = "Asia/Bishkek", ["TJ"] = "Asia/Dushanbe", ["AM"] = "Asia/Yerevan", ["AZ"] = "Asia/Baku", ["GE"] = "Asia/Tbilisi",
        ["MD"] = "Europe/Chisinau", ["TR"] = "Europe/Istanbul", ["RS"] = "Europe/Belgrade", ["ME"] = "Europe/Podgorica",
        ["CY"] = "Asia/Nicosia", ["AE"] = "Asia/Dubai", ["TH"] = "Asia/Bangkok", ["ID"] = "Asia/Jakarta", ["KR"] = "Asia/Seoul",
        ["JP"] = "Asia/Tokyo", ["CN"] = "Asia/Shanghai", ["IN"] = "Asia/Kolkata", ["GB"] = "Europe/London", ["DE"] = "Europe/Berlin",
        ["FR"] = "Europe/Paris", ["ES"] = "Europe/Madrid", ["IT"] = "Europe/Rome", ["PL"] = "Europe/Warsaw", ["NL"] = "Europe/Amsterdam",
        ["PT"] = "Europe/Lisbon", ["LV"] = "Europe/Riga", ["LT"] = "Europe/Vilnius", ["EE"] = "Europe/Tallinn", ["IL"] = "Asia/Jerusalem",
        ["US"] = "America/New_York", ["CA"] = "America/Toronto", ["BR"] = "America/Sao_Paulo", ["MX"] = "America/Mexico_City",
        ["AU"] = "Australia/Sydney",
    };

    /// <summary>
    /// The first zone given of the schedule's own and the location's, else the country's main zone,
    /// else <paramref name="fallback"/>, else this computer's zone (an IANA or Windows id).
    /// </summary>
    public static string ScheduleTimezone(string? scheduleTimezone, string? locationTimezone, string? country, string? fallback) =>
        new[] { scheduleTimezone, locationTimezone }.FirstOrDefault(z => !string.IsNullOrWhiteSpace(z))
        ?? (country is not null && ByCountry.TryGetValue(country.Trim(), out var zone) ? zone : null)
        ?? (string.IsNullOrWhiteSpace(fallback) ? TimeZoneInfo.Local.Id : fallback);
}
