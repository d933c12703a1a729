using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Hall;

namespace Garvora.Orders.Taking;

/// <summary>The favourites of the taking screen: whether a block is on the screen, and the dock row of quick-menu favourites.</summary>
public static class PosFavorites
{
    /// <summary>The block is laid on the location's screen and, when it has a switch, switched on.</summary>
    public static bool BlockShown(PosViewSettings view, string blockId) =>
        view.Screen.Shows(blockId) && (PosScreenCatalog.Element(blockId) is not { } e || view.ScreenFlags.On(e));

    /// <summary>Finds a menu item by id across the categories; null when the menu has none.</summary>
    public static Func<string, CdnMenuItem?> Resolver(IReadOnlyList<CdnCategory> categories)
    {
        var items = new Dictionary<string, CdnMenuItem>(StringComparer.Ordinal);
        foreach (var item in categories.SelectMany(c => c.Items)) items.TryAdd(item.Id, item);
        return id => items.GetValueOrDefault(id);
    }

    /// <summary>
    /// The dock: the first quick-menu tab with an entry the menu still has, and its first <paramref name="max"/>
    /// favourites; (-1, none) when no tab has any. A <c>tile:</c> entry is the quick tile, titled in
    /// <paramref name="locale"/>, with the item's name under it when the title differs.
    /// </summary>
    public static (int Tab, IReadOnlyList<PosFavoriteItem> Items) Dock(IReadOnlyList<IReadOnlyList<string>> tabs,
        Func<string, CdnMenuItem?> resolve, int max, IReadOnlyDictionary<string, PosQuickTile> tiles, string? locale)
    {
        for (var t = 0; t < tabs.Count; t++)
        {
            List<PosFavoriteItem> items = [.. tabs[t].Select(e => Favorite(e, resolve, tiles, locale)).OfType<PosFavoriteItem>().Take(max)];
            if (items.Count > 0) return (t, items);
        }
        return (-1, []);
    }

    private static PosFavoriteItem? Favorite(string entry, Func<string, CdnMenuItem?> resolve,
        IReadOnlyDictionary<string, PosQuickTile> tiles, string? locale)
    {
        var tileId = PosQuickTiles.IdOf(entry);
        var tile = tileId is null ? null : tiles.GetValueOrDefault(tileId);
        if (tileId is not null && tile is null || resolve(tile?.ItemId ?? entry) is not { } item) return null;
        var available = !item.Stoplist && item.Status is null or "active";
        if (tile is null) return new PosFavoriteItem(entry, item, available, null, null, item.Name, "");
        var title = PosQuickTiles.Title(tile, item.Name, locale);
        return new PosFavoriteItem(entry, item, available, tile, tileId, title, title == item.Name ? "" : item.Name);
    }
}
