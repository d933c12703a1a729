using System.Globalization;
using Garvora.Core.Models;

namespace DravaTra.Money;

/// <summary>Arithmetic of the cash shift screens: parsing amounts, rounding, the discrepancy and the blind view.</summary>
public static class CashShiftMath
{
    /// <summary>Rounds to cents, half away from zero.</summary>
    public static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>Opening float: zero or more; null when it does not parse.</summary>
    public static double? ParseOpeningFloat(string? text) => Parse(text) is { } v && v >= 0 ? v : null;

    /// <summary>Counted cash at close: zero or more; null when it does not parse.</summary>
    public static double? ParseCountedCash(string? text) => Parse(text) is { } v && v >= 0 ? v : null;

    /// <summary>A pay-in/out amount: above zero; null otherwise.</summary>
    public static double? ParseMovementAmount(string? text) => Parse(text) is { } v && v > 0 ? v : null;

    /// <summary>Counted against expected: exact within half a cent, else shortage or overage by the absolute difference.</summary>
    public static (DiscrepancyKind Kind, double Amount) Discrepancy(double counted, double expected)
    {
        var diff = Round2(counted - expected);
        return Math.Abs(diff) < 0.005 ? (DiscrepancyKind.Exact, 0)
            : diff < 0 ? (DiscrepancyKind.Shortage, -diff) : (DiscrepancyKind.Overage, diff);
    }

    /// <summary>Gross sales less add-on tax; null when the report carries no add-on tax.</summary>
    public static double? NetSales(CashReport r) => r.Tax is { } tax ? Round2(r.GrossSales - tax.Total) : null;

    /// <summary>A provisional report is blind when the location closes blind and the viewer is not a manager.</summary>
    public static bool ProvisionalBlind(bool locationBlind, bool manager) => locationBlind && !manager;

    /// <summary>
    /// The report as this viewer may see it: a provisional report under blind close loses the expected
    /// cash, the cash sales and the difference (any of them would give the expected cash away). Final reports are shown as they are.
    /// </summary>
    public static CashReport SeenBy(CashReport report, bool provisional, bool locationBlind, bool manager) =>
        provisional && !report.Blind && ProvisionalBlind(locationBlind, manager)
            ? report with { Blind = true, ExpectedCash = 0, GrossSales = 0, Discrepancy = null, Cash = report.Cash with { Total = 0 } }
            : report;

    private static double? Parse(string? text)
    {
        var t = (text ?? "").Trim().Replace(" ", "").Replace("\u00A0", "").Replace(',', '.');
        return t.Length > 0 && double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && double.IsFinite(v)
            ? Round2(v) : null;
    }
}
