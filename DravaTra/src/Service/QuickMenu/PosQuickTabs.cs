using System.Globalization;
using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// The quick-menu panes of the taking screen: which tab chips show and where, which pane is open (one at a time, the
/// chip toggles it; while one is open and nothing is searched it takes the menu's place), and what a pane lists.
/// </summary>
public static class PosQuickTabs
{
    /// <summary>The tabs that get a chip: those with entries, while the block shows and the screen is not being arranged.</summary>
    public static IReadOnlyList<int> Visible(IReadOnlyList<IReadOnlyList<string>> tabs, bool shown, bool arranging) =>
        !shown || arranging ? [] : [.. Enumerable.Range(0, Math.Min(tabs.Count, PosQuickTileSave.TabCount)).Where(i => tabs[i].Count > 0)];

    /// <summary>The blocks atop the menu column, in the layout's order.</summary>
    public static IReadOnlyList<string> MenuColumnOrder(PosScreenView screen) => screen.Ids("menuTop");

    /// <summary>
    /// Nowhere without chips or while searching; in the category strip when the strip shows (not as a tree) and the
    /// quick menu stands next to it; else in a row of their own.
    /// </summary>
    public static PosQuickChipsPlace Place(int chips, bool tree, IReadOnlyList<string> order, bool stripShown, bool searching)
    {
        if (chips == 0 || searching) return PosQuickChipsPlace.None;
        if (tree || !stripShown) return PosQuickChipsPlace.Row;
        var strip = IndexOf(order, "categoryStrip");
        var quick = IndexOf(order, "quickMenu");
        return strip >= 0 && quick >= 0 && Math.Abs(strip - quick) == 1 ? PosQuickChipsPlace.Strip : PosQuickChipsPlace.Row;
    }

    /// <summary>The pane that takes the menu's place: the open one, while the panes show and nothing is searched.</summary>
    public static int? Replacing(int? active, bool shown, string? query) =>
        shown && string.IsNullOrWhiteSpace(query) ? active : null;

    /// <summary>The tab a new tile goes to by default: the open pane, else the first.</summary>
    public static int DefaultTab(int? active) => active ?? 0;

    /// <summary>The chip toggles its pane: open it, or close it when it is the open one.</summary>
    public static int? Toggle(int? active, int tab) => active == tab ? null : tab;

    /// <summary>
    /// The open pane after a sync. For a new location or operator (<paramref name="identity"/> differs from the key),
    /// the first tab with entries opens when the setting asks for it, the panes show and the categories can be reached
    /// (a tree or the strip); else none. The same identity keeps the pane as it is.
    /// </summary>
    public static (int? Active, string? Key) Start(int? active, string? key, string identity, bool firstNonEmpty, bool shown,
        bool tree, bool stripShown, IReadOnlyList<IReadOnlyList<string>> tabs)
    {
        if (key == identity) return (active, key);
        if (!firstNonEmpty || !shown || !(tree || stripShown)) return (null, identity);
        var first = Visible(tabs, true, false);
        return (first.Count > 0 ? first[0] : null, identity);
    }

    /// <summary>What the menu area shows for the pane: changes when the pane, its entries or the settings revision change.</summary>
    public static string Signature(int? replacing, PosViewSettings view) =>
        replacing is not { } tab ? ""
        : string.Create(CultureInfo.InvariantCulture, $"q{tab}:{view.Rev}:") + string.Join(",", tab < view.QuickMenuTabs.Count ? view.QuickMenuTabs[tab] : []);

    /// <summary>The pane's entries the menu still has, in the tab's order: plain items and quick tiles titled in the language.</summary>
    public static IReadOnlyList<PosFavoriteItem> Items(PosViewSettings view, int tab, IReadOnlyList<CdnCategory> categories, string? locale) =>
        tab < 0 || tab >= view.QuickMenuTabs.Count ? []
        : PosFavorites.Dock([view.QuickMenuTabs[tab]], PosFavorites.Resolver(categories), int.MaxValue, view.QuickTiles, locale).Items;

    private static int IndexOf(IReadOnlyList<string> order, string id)
    {
        for (var i = 0; i < order.Count; i++) if (order[i] == id) return i;
        return -1;
    }
}
