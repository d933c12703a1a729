using System.Globalization;
using DravaTra.Catalog;
using Garvora.Core.Orders;
using Garvora.Orders.Taking;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// The rules of saving a ticket line as a quick tile: which line, what it orders (its options found again on the menu
/// item by name), the tile's name in the cashier's language, and where it goes: five tabs of at most
/// <see cref="PerTab"/> tiles, at most <see cref="MaxTiles"/> tiles in all; the same tile saved again into its tab
/// only takes the new name.
/// </summary>
public static class PosQuickTileSave
{
    public const int TabCount = 5;
    public const int PerTab = 24;
    public const int MaxTiles = 120;
    public const int MaxName = 40;

    /// <summary>The stored tabs as five lists (missing ones empty, extra ones dropped).</summary>
    public static IReadOnlyList<IReadOnlyList<string>> Tabs(IReadOnlyList<IReadOnlyList<string>> stored) =>
        [.. Enumerable.Range(0, TabCount).Select(i => i < stored.Count ? stored[i] : (IReadOnlyList<string>)[])];

    /// <summary>A tab's name as its chip shows it (the first tab is "1").</summary>
    public static string Key(int tab) => (tab + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>The line to save: the selected one when it is a menu item's line; with no selection, the last such line.</summary>
    public static TicketLine? TargetLine(IReadOnlyList<TicketLine> lines, string? selectedLineId)
    {
        static bool Fits(TicketLine l) => l is { IsCompanion: false, Item: not null };
        if (selectedLineId is null) return lines.LastOrDefault(Fits);
        return lines.FirstOrDefault(l => l.LineId == selectedLineId) is { } s && Fits(s) ? s : null;
    }

    public static PosQuickTileLineBlock LineBlock(TicketLine? line) =>
        line is null ? PosQuickTileLineBlock.NoLine
        : line.SoldByWeight || line.Kind == TicketLineKind.Measured ? PosQuickTileLineBlock.Weight
        : PosQuickTileLineBlock.None;

    /// <summary>What the tile will order besides the item: "name · options"; empty for a line without options.</summary>
    public static string Summary(TicketLine line) => line.OptionsText() is { Length: > 0 } o ? line.Name + " · " + o : "";

    /// <summary>Whether the line carries what a tile does not keep: a note, a serial, a discount, a course or a guest.</summary>
    public static bool HasMarks(TicketLine line) =>
        !string.IsNullOrWhiteSpace(line.Note) || line.SerialNumber is not null || line.LineDiscount is not null
        || line.Course is not null || line.GuestNo is not null;

    /// <summary>
    /// The tile of a line: its item with the options the line shows, found by name on the menu item (options stopped at
    /// <paramref name="now"/> are left out), and the quantity. Null when the line's item is not on the menu (no category).
    /// </summary>
    public static PosQuickTile? FromLine(TicketLine line, string? categoryId, string label, IReadOnlyDictionary<string, string> labels,
        int quantity, DateTimeOffset now)
    {
        if (line.Item is not { } item || categoryId is null) return null;
        bool On(IStopListed o) => !o.Stopped || o.StoppedUntil is { } until && until <= now;
        bool Is(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.CurrentCultureIgnoreCase);
        var variants = new Dictionary<string, string>(StringComparer.Ordinal);
        var addons = new List<string>();
        var modifiers = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var name in line.OptionNames ?? [])
        {
            if (item.VariantGroups.Where(g => !variants.ContainsKey(g.Id))
                    .SelectMany(g => g.Variants.Where(v => On(v) && Is(v.Name, name)).Select(v => (g.Id, v.Id))).FirstOrDefault() is { Item1: not null } hit)
                variants[hit.Item1] = hit.Item2;
            else if (item.Addons.FirstOrDefault(a => On(a) && Is(a.Name, name)) is { } addon)
                addons.Add(addon.Id);
            else if (item.Modifiers.SelectMany(g => g.Options.Where(o => On(o) && Is(o.Name, name)).Select(o => (g.Id, o.Id))).FirstOrDefault() is { Item1: not null } mod)
                (modifiers.TryGetValue(mod.Item1, out var list) ? list : modifiers[mod.Item1] = []).Add(mod.Item2);
        }
        var text = label.Trim();
        return new PosQuickTile(item.Id, text.Length == 0 ? null : text, Math.Clamp(quantity, 1, PosQuickTiles.MaxQty), variants, addons,
            modifiers.ToDictionary(p => p.Key, p => (IReadOnlyList<string>)p.Value, StringComparer.Ordinal), labels, Summary(line));
    }

    /// <summary>The name under the interface language; none when it is empty or just the item's own name (the menu translates that).</summary>
    public static IReadOnlyDictionary<string, string> LabelTranslations(string label, string? locale, IReadOnlyList<string> itemNames)
    {
        var text = label.Trim();
        var lang = (locale ?? "").Split('-', '_')[0].ToLowerInvariant();
        return text.Length == 0 || lang.Length == 0 || itemNames.Any(n => string.Equals(n.Trim(), text, StringComparison.CurrentCultureIgnoreCase))
            ? new Dictionary<string, string>()
            : new Dictionary<string, string> { [lang] = text };
    }

    /// <summary>Puts the tile at the end of the tab; the same tile already there only takes the new name.</summary>
    public static PosQuickTilePlaced Place(IReadOnlyList<IReadOnlyList<string>> tabs, IReadOnlyDictionary<string, PosQuickTile> tiles,
        int tab, PosQuickTile tile, int perTab, string? tileId)
    {
        var all = Tabs(tabs).Select(t => t.ToList()).ToList();
        tab = Math.Clamp(tab, 0, TabCount - 1);
        var next = new Dictionary<string, PosQuickTile>(tiles, StringComparer.Ordinal);
        if (all[tab].Select(PosQuickTiles.IdOf).FirstOrDefault(id => id is not null && tiles.TryGetValue(id, out var old) && Same(old, tile)) is { } same)
        {
            next[same] = tile;
            return new PosQuickTilePlaced(true, all, next, null, true, same);
        }
        if (all[tab].Count >= perTab) return new PosQuickTilePlaced(false, tabs, tiles, PosQuickTileSaveResult.TabFull, false, null);
        if (tiles.Count >= MaxTiles) return new PosQuickTilePlaced(false, tabs, tiles, PosQuickTileSaveResult.TotalLimit, false, null);
        var newId = tileId ?? NewTileId(tiles);
        next[newId] = tile;
        all[tab].Add(PosQuickTiles.Prefix + newId);
        return new PosQuickTilePlaced(true, all, next, null, false, newId);
    }

    /// <summary>What keeps the name and tab from being saved; null when they may be.</summary>
    public static PosQuickTileSaveResult? Validate(string name, IReadOnlyDictionary<string, PosQuickTile> tiles,
        IReadOnlyList<IReadOnlyList<string>> tabs, int tab) =>
        name.Trim().Length > MaxName ? PosQuickTileSaveResult.NameTooLong
        : Tabs(tabs)[Math.Clamp(tab, 0, TabCount - 1)].Count >= PerTab ? PosQuickTileSaveResult.TabFull
        : tiles.Count >= MaxTiles ? PosQuickTileSaveResult.TotalLimit
        : null;

    public static string? Error(PosQuickTileSaveResult? r, PosQuickTileSaveTexts t) => r switch
    {
        PosQuickTileSaveResult.NameTooLong => PosQuickTileSaveTexts.Fill(t.NameTooLong, "n", MaxName.ToString(CultureInfo.CurrentCulture)),
        PosQuickTileSaveResult.TabFull => t.TabFullHere,
        PosQuickTileSaveResult.TotalLimit => t.Limit,
        _ => null,
    };

    private static string NewTileId(IReadOnlyDictionary<string, PosQuickTile> tiles)
    {
        string id;
        do id = Guid.NewGuid().ToString("N")[..8];
        while (tiles.ContainsKey(id));
        return id;
    }

    private static bool Same(PosQuickTile a, PosQuickTile b) =>
        a.ItemId == b.ItemId && a.Quantity == b.Quantity
        && a.Variants.Count == b.Variants.Count && a.Variants.All(v => b.Variants.GetValueOrDefault(v.Key) == v.Value)
        && a.Addons.Order(StringComparer.Ordinal).SequenceEqual(b.Addons.Order(StringComparer.Ordinal))
        && a.Modifiers.Count == b.Modifiers.Count
        && a.Modifiers.All(m => b.Modifiers.GetValueOrDefault(m.Key) is { } o && m.Value.Order(StringComparer.Ordinal).SequenceEqual(o.Order(StringComparer.Ordinal)));
}
