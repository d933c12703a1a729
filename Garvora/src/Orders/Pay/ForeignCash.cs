using System.Globalization;

namespace Garvora.Orders.Pay;

/// <summary>Arithmetic of paying in a foreign currency at the location's rate.</summary>
public static class ForeignCash
{
    /// <summary>The local due in the foreign currency, rounded up to cents so it always covers; 0 without a rate.</summary>
    public static double Due(double localDue, double rate) =>
        rate > 0 && localDue > 0 ? Math.Ceiling(Math.Round(localDue / rate * 100, 6)) / 100 : 0;

    /// <summary>What foreign cash received buys: its local value, the local change and the foreign shortfall.</summary>
    public static ForeignCashQuote Quote(double localDue, double rate, double received)
    {
        var local = Math.Round(received * rate, 2, MidpointRounding.AwayFromZero);
        var due = Due(localDue, rate);
        return new ForeignCashQuote(received, local, Math.Max(0, Math.Round(local - localDue, 2)),
            Math.Max(0, Math.Round(due - received, 2)));
    }

    /// <summary>"12.50 USD".</summary>
    public static string Format(double amount, string code) =>
        amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + code;

    /// <summary>Round notes above the foreign due: the next 1, 5, 10, 20, 50 and 100, at most four.</summary>
    public static IReadOnlyList<double> QuickAmounts(double due)
    {
        if (!(due > 0)) return [];
        var list = new List<double>();
        foreach (var step in new[] { 1d, 5, 10, 20, 50, 100 })
        {
            var up = Math.Ceiling(due / step) * step;
            if (up > due && !list.Contains(up)) list.Add(up);
            if (list.Count == 4) break;
        }
        return list;
    }

    /// <summary>Today's local date as yyyy-MM-dd.</summary>
    public static string TodayLocal() => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>A rate is stale when it is missing, unreadable or dated before today.</summary>
    public static bool RateStale(string? rateDate, string today) =>
        !TryDate(rateDate, out var d) || !TryDate(today, out var t) || d < t;

    /// <summary>The rate's date as "dd.MM"; with the year when it is not this year's; the raw text when unreadable.</summary>
    public static string ShortDate(string? rateDate, string today)
    {
        if (!TryDate(rateDate, out var d)) return rateDate ?? "";
        var sameYear = TryDate(today, out var t) && t.Year == d.Year;
        return d.ToString(sameYear ? "dd.MM" : "dd.MM.yyyy", CultureInfo.InvariantCulture);
    }

    private static bool TryDate(string? s, out DateTime d) =>
        DateTime.TryParseExact((s ?? "").Trim().Length >= 10 ? s!.Trim()[..10] : s, "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
}
