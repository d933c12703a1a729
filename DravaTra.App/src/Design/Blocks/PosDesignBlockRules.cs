using System.Text.Json.Nodes;
using DravaTra.App.Design.Commands;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.Blocks;

/// <summary>
/// Rules for the block panel: elements of a zone laid out in rows belong to a block, whose order
/// is the document's <c>rowOrder</c> followed by the catalogue's order. Moving an entry is
/// suggested only through <see cref="PosDesignEditRules"/> and its validation.
/// </summary>
public static partial class PosDesignBlockRules
{
    /// <summary>
    /// The block an element belongs to, or null when its zone is not laid out in rows, it has
    /// no row, or its row does not list it.
    /// </summary>
    public static string? RowOf(string id, string zone)
    {
        var z = PosDesignCatalog.Zone(zone);
        // The zone must be laid out in rows and must define its rows.
        if (z is not { Order: "rows", Rows: { } rows }) return null;
        var row = PosDesignCatalog.Element(id)?.Row;
        if (row == null) return null;
        if (!rows.TryGetValue(row, out var members) || !members.Contains(id)) return null;
        return row;
    }

    /// <summary>
    /// A block's entries in their <b>effective</b> order: the members the document's
    /// <c>rowOrder.&lt;row&gt;</c> lists, in its order and without repeats, then every catalogue
    /// member it does not list. Entries the catalogue does not know are skipped.
    /// </summary>
    public static IReadOnlyList<string> RowOrder(PosScreenDesign d, string zone, string row)
    {
        var members = PosDesignCatalog.Zone(zone)?.Rows?.GetValueOrDefault(row) ?? Array.Empty<string>();
        var order = new List<string>();
        // Listed ids that are not catalogue members are dropped, and so are repeats. An unknown
        // zone or row has no members, so rowOrder is ignored.
        foreach (var mem in PosDesignJson.Strings(d.Part?["rowOrder"]?[row]))
            if (members.Contains(mem) && !order.Contains(mem)) order.Add(mem);
        foreach (var mem in members)
            if (!order.Contains(mem)) order.Add(mem);
        return order;
    }

    /// <summary>The block's entries in effective order without those the document hides (what the row shows).</summary>
    public static IEnumerable<string> VisibleRow(PosScreenDesign d, string zone, string row) =>
        RowOrder(d, zone, row).Where(id => !d.Hidden.Contains(id));

    /// <summary>
    /// Add the blocks' move suggestions. In a fixed zone both directions carry the reason
    /// validation gives against a move to <c>index 0</c>, and nothing when it passes or is a
    /// no-op. In a row block an entry may move one step towards either visible neighbour; the
    /// destination <c>index</c> is taken from the effective order without the moved element. A
    /// valid move offers its op, a rejected one its reason, a no-op nothing.
    /// </summary>
    public static PosDesignActions Adjust(PosDesignEditRules r, PosDesignActions a)
    {
        if (a.Kind != PosDesignTargetKind.Block) return a;
        var d = r.Design;
        if (PosDesignCatalog.Zone(a.Zone)?.Order == "fixed")
        {
            // Both directions share one check against index 0. A fixed zone never offers a move
            // op, only a reason.
            var did = r.Try(PosDesignOp.Move(a.Id, a.Zone, 0));
            var step = did is null or "noop" ? PosDesignStep.None : new PosDesignStep(null, did);
            return a with
            {
                Prev = a.Index > 1 ? step : PosDesignStep.None,
                Next = a.Index < a.Count ? step : PosDesignStep.None,
            };
        }
        var row = RowOf(a.Id, a.Zone);
        if (row == null) return a;
        var visible = VisibleRow(d, a.Zone, row).ToList();
        int at = visible.IndexOf(a.Id);
        if (at < 0) return a;
        var without = RowOrder(d, a.Zone, row).Where(x => x != a.Id).ToList();
        PosDesignStep P(int delta)
        {
            int y = at + delta;
            if (y < 0 || y >= visible.Count) return PosDesignStep.None;
            int di = without.IndexOf(visible[y]);
            // Moving before the previous neighbour takes that neighbour's index, and moving after
            // the next one takes its index plus one. Example: order A,B,C,D with B hidden: moving
            // C back gives index 0, and moving it forward gives index 3.
            var op = PosDesignOp.Move(a.Id, a.Zone, delta < 0 ? di : di + 1);
            var did = r.Try(op);
            // Try returns null when the move is valid, "noop" when nothing would change, and
            // otherwise a reason.
            return did switch { null => new PosDesignStep(op, null), "noop" => PosDesignStep.None, _ => new PosDesignStep(null, did) };
        }
        // Index and Count are replaced by the position among visible entries.
        return a with { Prev = P(-1), Next = P(1), Index = at + 1, Count = visible.Count };
    }

    /// <summary>The sheets an element can open, or none.</summary>
    public static IReadOnlyList<PosDesignSheetKind> PropsOf(string id) => id switch
    {
        "catalogGrid" => [PosDesignSheetKind.Catalog, PosDesignSheetKind.Geometry],
        "ticketLines" => [PosDesignSheetKind.ListView, PosDesignSheetKind.Geometry],
        _ => [],
    };
    /// <summary>
    /// Only Geometry has its own action; every other sheet shares the props action.
    /// </summary>
    public static string ActId(PosDesignSheetKind k) => k == PosDesignSheetKind.Geometry ? "pos-dm-act-geometry" : "pos-dm-act-props";

    /// <summary>Shell name → core element id.</summary>
    public static IReadOnlyDictionary<string, string> Aliases { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["pos-search"] = "search", ["pos-open-scan"] = "scan",
            ["pos-category-strip"] = "categoryStrip", ["pos-category-trail"] = "categoryStrip",
            ["pos-quick-menu"] = "quickMenu", ["pos-numpad-block"] = "numpad",
            ["pos-guest-count"] = "guestCount", ["pos-guest-bar"] = "guestAssign",
            ["pos-table-button"] = "table", ["pos-order-type-toggle"] = "orderType",
            ["pos-chip-service-mode"] = "serviceMode", ["pos-credit-chip"] = "creditAvailable",
            ["pos-hall-chip"] = "hallPanel", ["pos-upsell"] = "upsell",
            ["pos-order-notes"] = "orderNote", ["pos-favorite-dock"] = "favoriteDock",
            ["pos-ticket-pane"] = "ticketLines",
        };
}

/// <summary>
/// One preview option: its tail, the op it applies, and whether it is the current choice.
/// </summary>
public sealed record PosDesignChoice(string Tail, JsonObject Op, bool Current);

/// <summary>How the screen currently shows the catalog.</summary>
public sealed record PosCatalogNow(
    DravaTra.Catalog.PosLayout View,
    int ListColumns,
    int TileColumns,
    DravaTra.Catalog.PosTileSize Size,
    bool Photo,
    bool Price,
    int NameLines)
{
    /// <summary>
    /// Tiles wins over any column count. A list view counts as "list" only when it has exactly one
    /// column.
    /// </summary>
    public string ViewCode => View == DravaTra.Catalog.PosLayout.Tiles ? "tiles" : ListColumns == 1 ? "list" : "columns";
}
