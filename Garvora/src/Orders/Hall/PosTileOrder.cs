namespace Garvora.Orders.Hall;

/// <summary>The hand-arranged order of the category tiles on the taking screen (the location's <c>tileOrder</c>).</summary>
public static class PosTileOrder
{
    /// <summary>
    /// Every category id of the menu: those the order names first, in its order, then the rest in menu order.
    /// Ids the menu no longer has are dropped.
    /// </summary>
    public static IReadOnlyList<string> OrderedAll(IReadOnlyList<CdnCategory> categories, IReadOnlyList<string> order) =>
        [.. Apply(categories, order).Select(c => c.Id).OfType<string>().Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// The picked tile moved to the place of the tile it was dropped on; null when either is not in the list or
    /// they are the same tile (nothing to save).
    /// </summary>
    public static IReadOnlyList<string>? Move(IReadOnlyList<string> ids, string sourceId, string targetId)
    {
        var from = IndexOf(ids, sourceId);
        var to = IndexOf(ids, targetId);
        if (from < 0 || to < 0 || from == to) return null;
        var next = ids.ToList();
        next.RemoveAt(from);
        next.Insert(to, sourceId);
        return next;
    }

    /// <summary>The tiles sorted by the order: named ones first in its order, the others after them as they came.</summary>
    public static IReadOnlyList<CdnCategory> Apply(IReadOnlyList<CdnCategory> shown, IReadOnlyList<string> order)
    {
        if (order.Count == 0) return shown;
        var rank = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < order.Count; i++) rank.TryAdd(order[i], i);
        return [.. shown.Select((c, i) => (c, i))
            .OrderBy(x => x.c.Id is { } id && rank.TryGetValue(id, out var r) ? r : order.Count + x.i)
            .Select(x => x.c)];
    }

    private static int IndexOf(IReadOnlyList<string> ids, string id)
    {
        for (var i = 0; i < ids.Count; i++)
            if (ids[i] == id) return i;
        return -1;
    }
}
