using System.Globalization;

namespace Garvora.Orders.Pay;

/// <summary>Cash the cashier typed in: reading the amount, the change it gives, and quick banknote amounts.</summary>
public static class CashTender
{
    /// <summary>The cash received against the payable: the change when it covers the bill.</summary>
    public sealed record Result(double Received, double Change, bool Enough);

    /// <summary>A typed amount: spaces ignored, comma or dot as the decimal mark; null when empty, not a number or negative.</summary>
    public static double? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var clean = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace(',', '.');
        return double.TryParse(clean, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)
               && !double.IsNaN(v) && !double.IsInfinity(v) ? v : null;
    }

    /// <summary>An amount as an editable text: invariant, no grouping, at most two decimals (5 → "5", 5.5 → "5.5").</summary>
    public static string PlainAmount(double amount) => Math.Round(amount, 2).ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// The tender against the payable. An empty field means the exact amount; an unreadable one counts as nothing
    /// received. Change is rounded to cents and never negative.
    /// </summary>
    public static Result Resolve(string? text, double payable)
    {
        var received = string.IsNullOrWhiteSpace(text) ? payable : Parse(text) ?? 0;
        var diff = Math.Round(received - payable, 2, MidpointRounding.AwayFromZero);
        return new Result(received, Math.Max(0, diff), diff >= 0);
    }

    /// <summary>Round banknote amounts just above the due (next 10, 50, 100, 500, 1000, 5000), at most four.</summary>
    public static IReadOnlyList<double> QuickOptions(double due)
    {
        if (!(due > 0)) return [];
        var list = new List<double>();
        foreach (var step in new[] { 10d, 50, 100, 500, 1000, 5000 })
        {
            var up = Math.Ceiling(due / step) * step;
            if (up > due && !list.Contains(up)) list.Add(up);
            if (list.Count == 4) break;
        }
        return list;
    }
}
