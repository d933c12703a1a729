using DravaTra.Money;

namespace DravaTra.ShiftClose;

/// <summary>A line of the shift report's rounding block: its label, the amount as shown, and whether it is one donation fund.</summary>
public sealed record CashRoundingRow(string Label, string Value, bool Fund);

/// <summary>The shift report's cash rounding and round-up donations.</summary>
public static class CashRoundingReport
{
    /// <summary>
    /// The net cash rounding (when any was applied), then the donations in total, then each fund
    /// when they went to more than one named fund.
    /// </summary>
    public static IReadOnlyList<CashRoundingRow> Rows(CashReport r, string roundingLabel, string donationsLabel, Func<double, string> money)
    {
        var rows = new List<CashRoundingRow>();
        if (r.CashRounding.Count > 0) rows.Add(new(roundingLabel, money(r.CashRounding.Sum(e => e.Total)), false));
        if (r.Donations.Count == 0) return rows;
        rows.Add(new(donationsLabel, money(r.Donations.Sum(e => e.Total)), false));
        var funds = r.Donations.Where(e => !string.IsNullOrWhiteSpace(e.Key)).GroupBy(e => e.Key!).ToList();
        if (funds.Count > 1)
            rows.AddRange(funds.Select(g => new CashRoundingRow(g.Key, money(g.Sum(e => e.Total)), true)));
        return rows;
    }
}
