using System.Globalization;
using Garvora.Core.Support;

namespace DravaTra.ShiftClose;

/// <summary>What is wrong with a draft: the denominations whose count is not a whole number, and a rest that is not an amount.</summary>
public sealed record CashCountErrors(IReadOnlyList<string> Keys, bool Rest)
{
    public bool Any => Keys.Count > 0 || Rest;
}

/// <summary>
/// Counting cash by denomination at shift open and close: the tables of banknotes and coins, the
/// draft's rules (counts are whole numbers up to 999 999, the rest an amount) and the count sent
/// with the shift.
/// </summary>
public static class CashCounting
{
    public const int MaxCount = 999_999;

    private static readonly Dictionary<string, Denominations> Tables = new(StringComparer.OrdinalIgnoreCase)
    {
        ["RUB"] = new([5000, 2000, 1000, 500, 200, 100, 50, 10], [10, 5, 2, 1]),
        ["USD"] = new([100, 50, 20, 10, 5, 2, 1], [1, 0.5, 0.25, 0.1, 0.05, 0.01]),
        ["EUR"] = new([500, 200, 100, 50, 20, 10, 5], [2, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01]),
        ["GBP"] = new([50, 20, 10, 5], [2, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01]),
        ["GEL"] = new([200, 100, 50, 20, 10, 5], [2, 1, 0.5, 0.2, 0.1, 0.05]),
        ["KZT"] = new([20000, 10000, 5000, 2000, 1000, 500], [200, 100, 50, 20, 10, 5]),
        ["BYN"] = new([200, 100, 50, 20, 10, 5], [2, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01]),
        ["UAH"] = new([1000, 500, 200, 100, 50, 20, 10], [10, 5, 2, 1, 0.5, 0.1]),
        ["AMD"] = new([100000, 50000, 20000, 10000, 5000, 2000, 1000], [500, 200, 100, 50, 20, 10]),
        ["TRY"] = new([200, 100, 50, 20, 10, 5], [1, 0.5, 0.25, 0.1, 0.05]),
        ["AED"] = new([1000, 500, 200, 100, 50, 20, 10, 5], [1, 0.5, 0.25]),
    };

    /// <summary>The currency's denominations; null when there is no table for it.</summary>
    public static Denominations? DenominationsFor(string? currency) => currency is null ? null : Tables.GetValueOrDefault(currency.Trim());

    /// <summary>The coins that are not banknotes too (a value printed both ways is counted once, with the bills).</summary>
    public static IReadOnlyList<double> CoinsBesideBills(Denominations d) => d.Coins.Where(c => !d.Bills.Contains(c)).ToList();

    /// <summary>The draft key of a denomination: its value with up to two decimals, invariant ("100", "0.5").</summary>
    public static string Key(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>The denomination as the interface language writes it: "5 000", "0,50".</summary>
    public static string FormatDenomination(double value, string? locale)
    {
        CultureInfo culture;
        try { culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(locale) ? "en" : locale); }
        catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
        return value.ToString(value % 1 == 0 ? "N0" : "N2", culture);
    }

    public static CashCountDraft SetCount(CashCountDraft d, double value, string? text) =>
        d with { Counts = d.Counts.SetItem(Key(value), (text ?? "").Trim()) };

    /// <summary>One more or one less of a denomination; an unreadable count starts from zero, and it never goes below zero.</summary>
    public static CashCountDraft Step(CashCountDraft d, double value, int delta)
    {
        var n = Math.Clamp((ParseCount(d.CountOf(value)) ?? 0) + delta, 0, MaxCount);
        return SetCount(d, value, n == 0 ? "" : n.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>A row's sum: the value times a valid count, 0 otherwise.</summary>
    public static double RowSum(double value, string? count) =>
        ParseCount(count) is { } n ? (double)Math.Round((decimal)value * n, 2) : 0;

    public static CashCountErrors Errors(CashCountDraft d) =>
        new(d.Counts.Where(c => c.Value.Length > 0 && ParseCount(c.Value) is null).Select(c => c.Key).OrderBy(k => k, StringComparer.Ordinal).ToList(),
            d.Rest.Trim().Length > 0 && ParseAmount(d.Rest) is null);

    /// <summary>The count the draft holds; invalid entries are left out.</summary>
    public static CashCount FromDraft(CashCountDraft d, string? currency)
    {
        var lines = d.Counts
            .Select(c => (Value: double.Parse(c.Key, CultureInfo.InvariantCulture), Count: ParseCount(c.Value)))
            .Where(c => c.Count > 0)
            .OrderByDescending(c => c.Value)
            .Select(c => new CashCountLine(c.Value, c.Count!.Value)).ToList();
        return new CashCount(lines, ParseAmount(d.Rest) ?? 0);
    }

    public static bool IsEmpty(CashCount c) => c.Lines.All(l => l.Count == 0) && c.Rest == 0;

    /// <summary>The count to send with the shift: null while the draft has errors or nothing counted.</summary>
    public static CashCount? Sendable(CashCountDraft d, string? currency)
    {
        if (Errors(d).Any) return null;
        var count = FromDraft(d, currency);
        return IsEmpty(count) ? null : count;
    }

    private static int? ParseCount(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n <= MaxCount ? n : null;

    private static double? ParseAmount(string text) =>
        decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)
        && decimal.Round(v, 2) == v ? (double)v : null;
}
