using System.Globalization;
using Garvora.Core.Models;

namespace DravaTra.Catalog;

/// <summary>Captions of menu periods and scheduled discounts.</summary>
public static class PosMenuPeriod
{
    /// <summary>A percentage as the cashier reads it: <c>10%</c>, <c>12.5%</c>.</summary>
    public static string PercentLabel(double percent) =>
        Math.Round(percent, 2).ToString("0.##", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// When a hand-set period ends, as local time in the location's zone: <c>18:00</c> today, <c>12.03 18:00</c> on
    /// another day; empty when it runs until changed or the time cannot be read.
    /// </summary>
    public static string UntilLabel(MenuPeriodOverride period, string? timezone, DateTimeOffset? now = null)
    {
        if (!DateTimeOffset.TryParse(period.Until, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var until))
            return "";
        var zone = TimeZoneInfo.Local;
        if (!string.IsNullOrWhiteSpace(timezone))
        {
            try { zone = TimeZoneInfo.FindSystemTimeZoneById(timezone); }
            catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { }
        }
        var at = TimeZoneInfo.ConvertTime(until, zone);
        var today = TimeZoneInfo.ConvertTime(now ?? DateTimeOffset.UtcNow, zone).Date;
        return at.Date == today
            ? at.ToString("HH:mm", CultureInfo.InvariantCulture)
            : at.ToString("dd.MM HH:mm", CultureInfo.InvariantCulture);
    }
}
