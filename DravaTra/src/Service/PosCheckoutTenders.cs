using DravaTra.Hotel;

namespace DravaTra.Service;

/// <summary>The tenders a checkout takes: what was handed over by method, merged so each method appears once.</summary>
public static class PosCheckoutTenders
{
    /// <summary>The selected method covering the amount due (cash when none is selected); nothing for no amount.</summary>
    public static IReadOnlyList<FolioSettlePlan.Tender> Tendered(string? method, long dueMinor) =>
        dueMinor == 0 ? [] : [new(string.IsNullOrWhiteSpace(method) ? "cash" : method, dueMinor)];

    /// <summary>Both sets merged: amounts of one method add up, methods keep their first order, empty ones drop out.</summary>
    public static IReadOnlyList<FolioSettlePlan.Tender> Add(IReadOnlyList<FolioSettlePlan.Tender> a, IReadOnlyList<FolioSettlePlan.Tender> b) =>
    [
        .. a.Concat(b).GroupBy(t => t.Method, StringComparer.Ordinal)
            .Select(g => new FolioSettlePlan.Tender(g.Key, g.Sum(t => t.AmountMinor)))
            .Where(t => t.AmountMinor != 0),
    ];
}
