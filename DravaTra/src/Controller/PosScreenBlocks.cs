using DravaTra.Catalog;

namespace DravaTra.Controller;

/// <summary>Puts a screen's blocks in the order its layout gives.</summary>
public static class PosScreenBlocks
{
    /// <summary>
    /// <paramref name="ids"/> in the screen's order: blocks the layout places come first, by zone and position; blocks it
    /// does not place keep their own order after them; hidden blocks are left out.
    /// </summary>
    public static IReadOnlyList<string> Arrange(PosScreenView screen, IEnumerable<string> ids)
    {
        var given = ids.Distinct(StringComparer.Ordinal).ToList();
        if (screen.Resolved is not { } r) return given;
        var hidden = r.Hidden.ToHashSet(StringComparer.Ordinal);
        var zoneRank = r.Zones.Keys.Select((z, i) => (z, i)).ToDictionary(x => x.z, x => x.i, StringComparer.Ordinal);
        int Rank(string id) => r.Placement.TryGetValue(id, out var zone)
            ? zoneRank[zone] * 1000 + r.Zones[zone].ToList().IndexOf(id)
            : int.MaxValue;
        return [.. given.Where(id => !hidden.Contains(id)).Select((id, i) => (id, i)).OrderBy(x => Rank(x.id)).ThenBy(x => x.i).Select(x => x.id)];
    }
}
