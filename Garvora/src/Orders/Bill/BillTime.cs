using System.Globalization;

namespace Garvora.Orders.Bill;

/// <summary>Times as printed on paper.</summary>
public static class BillTime
{
    /// <summary>"dd.MM.yyyy HH:mm" in the given zone, the machine's local zone when none is given.</summary>
    public static string Paper(DateTimeOffset at, TimeZoneInfo? zone = null) =>
        TimeZoneInfo.ConvertTime(at, zone ?? TimeZoneInfo.Local).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
}
