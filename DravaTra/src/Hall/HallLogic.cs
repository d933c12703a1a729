using System.Globalization;

namespace DravaTra.Hall;

/// <summary>Shared rules of the hall: which bills are open, and ISO times as Unix milliseconds.</summary>
public static class HallLogic
{
    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded", "paid", "voided" };

    /// <summary>A bill still runs at its table: any status but a final one (a missing status counts as open).</summary>
    public static bool IsOpenOrderStatus(string? status) => !Closed.Contains(status ?? "");

    /// <summary>The ISO time as Unix ms (a time without an offset is UTC); null when it does not parse.</summary>
    public static long? ParseIsoMillis(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t.ToUnixTimeMilliseconds() : null;

    /// <summary>Unix ms as an ISO UTC time with milliseconds.</summary>
    public static string Iso(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
}
