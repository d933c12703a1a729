using Garvora.Orders.Hall;

namespace DravaTra.Catalog;

/// <summary>The stop list sheet: the menu's items as rows, and the split into those off sale and those on sale.</summary>
public static class PosStopList
{
    /// <summary>One row per item of the menu (an item in two categories once), in menu order.</summary>
    public static IReadOnlyList<PosStopRow> Rows(IReadOnlyList<CdnCategory> menu) =>
        [.. menu.SelectMany(c => c.Items.Select(i => new PosStopRow(i, c.Id ?? ""))).DistinctBy(r => r.Item.Id)];


    /// <summary>
    /// The rows whose name contains <paramref name="query"/> (all for a blank query), split into the stopped ones and the
    /// ones on sale, each by name.
    /// </summary>
    public static (IReadOnlyList<PosStopRow> Out, IReadOnlyList<PosStopRow> InStock) Split(IReadOnlyList<PosStopRow> rows, string? query)
    {
        var q = (query ?? "").Trim();
        var hits = rows.Where(r => q.Length == 0 || r.Item.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase))
            .OrderBy(r => r.Item.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        return ([.. hits.Where(r => r.Item.Stoplist)], [.. hits.Where(r => !r.Item.Stoplist)]);
    }
}
