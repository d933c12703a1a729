namespace DravaTra.Service.QuickMenu;

/// <summary>Edits of one quick-menu tab in the editor: full or not, an entry out, an item in or out.</summary>
public static class PosQuickMenuTabs
{
    public static bool Full(IReadOnlyList<IReadOnlyList<string>> tabs, int tab) =>
        tab >= 0 && tab < tabs.Count && tabs[tab].Count >= PosQuickTileSave.PerTab;

    /// <summary>The tabs with the entry taken out of the tab.</summary>
    public static IReadOnlyList<IReadOnlyList<string>> Remove(IReadOnlyList<IReadOnlyList<string>> tabs, int tab, string entry) =>
        [.. tabs.Select((t, i) => i == tab ? [.. t.Where(e => e != entry)] : t)];

    /// <summary>The tabs with the item taken out of the tab when it is there, else put at its end; null when the tab is full.</summary>
    public static IReadOnlyList<IReadOnlyList<string>>? Toggle(IReadOnlyList<IReadOnlyList<string>> tabs, int tab, string itemId)
    {
        if (tab < 0 || tab >= tabs.Count) return null;
        if (tabs[tab].Contains(itemId)) return Remove(tabs, tab, itemId);
        return Full(tabs, tab) ? null : [.. tabs.Select((t, i) => i == tab ? [.. t, itemId] : t)];
    }
}
