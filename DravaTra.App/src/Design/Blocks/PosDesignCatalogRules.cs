/*
 * Builds the catalog look pickers from the current state in PosCatalogNow. Each returned choice
 * carries a setCatalogLook patch, except the choice already in effect, which gets a null patch and
 * is flagged selected. Column counts pass through Cols, which turns 0 into "auto", and ColsTail
 * gives the matching label. Outside tile view, Sizes returns an empty list and Photo returns null.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
namespace DravaTra.App.Design.Blocks;
/// <summary>Catalog look pickers (view, columns, size, photo, price, lines). One <c>setCatalogLook</c> patch
/// per click; the current choice carries no patch. Pure.</summary>
public static class PosDesignCatalogRules
{
    /// <summary>Wraps the given catalog look values in one patch op.</summary>
    public static JsonObject Patch(JsonObject patch) => new()
    {
        ["op"] = "setCatalogLook", ["patch"] = patch,
    };
    /// <summary>Every catalog look back to inherited.</summary>
    public static JsonObject Reset() => new()
    {
        ["op"] = "setCatalogLook", ["patch"] = null,
    };
    /// <summary>0 is auto; otherwise the count itself.</summary>
    private static JsonNode Cols(int n) => n == 0 ? JsonValue.Create("auto") : JsonValue.Create(n);
    /// <summary>
    /// Label matching Cols: 0 reads "auto" and 4 reads "4". Invariant formatting keeps the digits
    /// independent of the user's culture.
    /// </summary>
    public static string ColsTail(int n) =>
        n == 0 ? "auto" : n.ToString(CultureInfo.InvariantCulture);
    public static IReadOnlyList<PosDesignChoice> Views(PosCatalogNow n)
    {
        // The view code only decides which choice is current. Tiles patches catalogView "grid",
        // while list and columns both patch "list" and differ only in catalogListColumns.
        var v = n.ViewCode;
        // Choosing columns keeps a count above 1 and otherwise sends "auto". For example,
        // ListColumns 3 patches 3, and ListColumns 1 patches "auto".
        return
        [
            new PosDesignChoice("tiles", v == "tiles" ? null
            : Patch(new JsonObject { ["catalogView"] = "grid" }), v == "tiles"),
            new PosDesignChoice("list", v == "list" ? null
            : Patch(new JsonObject { ["catalogView"] = "list", ["catalogListColumns"] = 1 }), v == "list"),
            new PosDesignChoice("columns", v == "columns" ? null
            : Patch(new JsonObject
            {
                ["catalogView"] = "list",
                ["catalogListColumns"] = Cols(n.ListColumns > 1 ? n.ListColumns : 0),
            }), v == "columns"),
        ];
    }
    /// <summary>Each view admits its own column counts; the current count is a no-op row.</summary>
    public static IReadOnlyList<PosDesignChoice> Columns(PosCatalogNow n)
    {
        // Key, current count and allowed counts depend on the view. Any other view gets an empty
        // key, cur -1 and no values, so the picker is an empty list.
        var (key, cur, values) = n.ViewCode switch
        {
            "tiles" => ("tileColumns", n.TileColumns, new[] { 0, 2, 3, 4, 5, 6 }),
            "columns" => ("catalogListColumns", n.ListColumns, new[] { 0, 2, 3, 4 }),
            _ => (string.Empty, -1, Array.Empty<int>()),
        };
        // A count equal to cur gets no patch and is selected. For example, tiles at 4 yields auto,
        // 2, 3, 5 and 6 with patches, and 4 selected.
        return
        [
            .. values.Select(v => new PosDesignChoice(ColsTail(v), v == cur ? null
            : Patch(new JsonObject { [key] = Cols(v) }), v == cur)),
        ];
    }
    /// <summary>
    /// Sizes other than Small or Large count as "md", so "md" is the selected row for them.
    /// </summary>
    public static IReadOnlyList<PosDesignChoice> Sizes(PosCatalogNow n) =>
        n.View != PosLayout.Tiles ? Array.Empty<PosDesignChoice>()
        : [.. new[] { "sm", "md", "lg" }.Select(s => new PosDesignChoice(s, s == (n.Size switch
        {
            PosTileSize.Small => "sm", PosTileSize.Large => "lg", _ => "md",
        }) ? null : Patch(new JsonObject { ["tileSize"] = s }), s == (n.Size switch
        {
            PosTileSize.Small => "sm", PosTileSize.Large => "lg", _ => "md",
        })))];
    /// <summary>Toggles showing photos; tiles only.</summary>
    public static PosDesignChoice Photo(PosCatalogNow n) =>
        n.View != PosLayout.Tiles ? null
        : new PosDesignChoice("photo", Patch(new JsonObject { ["showImages"] = !n.Photo }), n.Photo);
    /// <summary>Toggles showing prices.</summary>
    public static PosDesignChoice Price(PosCatalogNow n) =>
        new("price", Patch(new JsonObject { ["showPrices"] = !n.Price }), n.Price);
    /// <summary>
    /// If NameLines falls outside 1 to 3, no row is selected and all three rows carry a patch.
    /// </summary>
    public static IReadOnlyList<PosDesignChoice> Lines(PosCatalogNow n) =>
        [.. new[] { 1, 2, 3 }.Select(v => new PosDesignChoice(v.ToString(CultureInfo.InvariantCulture),
            v == n.NameLines ? null : Patch(new JsonObject { ["nameLines"] = v }), v == n.NameLines))];
}
