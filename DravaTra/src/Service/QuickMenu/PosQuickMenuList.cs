using System.Globalization;
using DravaTra.Catalog;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// The tile list of the quick-menu editor: the saved tiles grouped by the tab they stand in (★1…★5, the open tab
/// left out), then those in no tab (id null), each group filtered by the search on the tile's names.
/// </summary>
public static class PosQuickMenuList
{
    public static IReadOnlyList<PosQuickMenuGroup> Build(IReadOnlyDictionary<string, PosQuickTile> tiles,
        IReadOnlyList<IReadOnlyList<string>> tabs, int active, string? query)
    {
        var q = (query ?? "").Trim();
        bool Match(string id) => q.Length == 0 || tiles.TryGetValue(id, out var t)
            && new[] { t.Label, t.ItemId }.Concat(t.Labels.Values).Any(s => s?.Contains(q, StringComparison.CurrentCultureIgnoreCase) == true);
        var groups = new List<PosQuickMenuGroup>();
        var placed = new HashSet<string>(StringComparer.Ordinal);
        for (var i = 0; i < tabs.Count; i++)
        {
            var ids = tabs[i].Select(PosQuickTiles.IdOf).OfType<string>().Where(tiles.ContainsKey).Distinct().ToList();
            placed.UnionWith(ids);
            if (i == active) continue;
            var shown = ids.Where(Match).ToList();
            if (shown.Count > 0)
                groups.Add(new PosQuickMenuGroup("tab-" + (i + 1).ToString(CultureInfo.InvariantCulture), "★" + (i + 1).ToString(CultureInfo.CurrentCulture),
                    ids.Count.ToString(CultureInfo.CurrentCulture) + "/" + PosQuickTileSave.PerTab.ToString(CultureInfo.CurrentCulture), shown));
        }
        var loose = tiles.Keys.Where(id => !placed.Contains(id) && Match(id)).Order(StringComparer.Ordinal).ToList();
        if (loose.Count > 0) groups.Add(new PosQuickMenuGroup(null, "✨", null, loose));
        return groups;
    }

    /// <summary>No tiles at all, or none for the search.</summary>
    public static string EmptyMessage(string? query, PosQuickTileSaveTexts t) =>
        string.IsNullOrWhiteSpace(query) ? t.PickerEmpty : PosQuickTileSaveTexts.Fill(t.NoMatch, "query", query.Trim());
}

/// <summary>A group of the editor's tile list: its id (null: tiles in no tab), heading, second line and tile ids.</summary>
public sealed record PosQuickMenuGroup(string? Id, string Label, string? Sub, IReadOnlyList<string> TileIds);
