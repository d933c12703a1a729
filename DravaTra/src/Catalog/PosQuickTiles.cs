using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;

namespace DravaTra.Catalog;

/// <summary>The rules of quick tiles: how a tab names a tile, the tile's title, its extras and the quantity bounds.</summary>
public static class PosQuickTiles
{
    /// <summary>The prefix a tab entry carries when it points at a tile rather than at a plain item.</summary>
    public const string Prefix = "tile:";

    public const int MaxQty = 99;

    /// <summary>The tile id of a tab entry (<c>tile:abc</c> → <c>abc</c>); null for a plain item id.</summary>
    public static string? IdOf(string entry) =>
        entry.StartsWith(Prefix, StringComparison.Ordinal) && entry.Length > Prefix.Length ? entry[Prefix.Length..] : null;

    /// <summary>A quantity as a tile keeps it: whole, 1 to <see cref="MaxQty"/>.</summary>
    public static int ClampQty(double quantity) =>
        double.IsNaN(quantity) ? 1 : (int)Math.Clamp(Math.Round(quantity, MidpointRounding.AwayFromZero), 1, MaxQty);

    /// <summary>
    /// The tile's title in <paramref name="locale"/>: its translated label, else its own label, else the item's name.
    /// </summary>
    public static string Title(PosQuickTile tile, string itemName, string? locale)
    {
        var lang = (locale ?? "").Split('-', '_')[0].ToLowerInvariant();
        if (lang.Length > 0 && tile.Labels.TryGetValue(lang, out var translated) && !string.IsNullOrWhiteSpace(translated))
            return translated.Trim();
        return string.IsNullOrWhiteSpace(tile.Label) ? itemName : tile.Label.Trim();
    }

    /// <summary>
    /// What the tile's preset modifiers add to one item, and whether any of them costs money (the face then reads
    /// "from"). Picks the item no longer offers add nothing.
    /// </summary>
    public static (double Extras, bool Priced) Extras(CdnMenuItem item, PosQuickTile tile)
    {
        var extras = ModifierGroups.Price(item.Modifiers, tile.Modifiers, new Dictionary<string, string>());
        return (extras, extras > 0);
    }

    /// <summary>Reads the view settings' <c>quickTiles</c> object (id → tile); malformed entries are skipped.</summary>
    public static IReadOnlyDictionary<string, PosQuickTile> Read(JsonNode? node)
    {
        var tiles = new Dictionary<string, PosQuickTile>(StringComparer.Ordinal);
        if (node is not JsonObject o) return tiles;
        foreach (var (id, raw) in o)
        {
            if (raw is not JsonObject t || Str(t["itemId"]) is not { Length: > 0 } itemId) continue;
            tiles[id] = new PosQuickTile(itemId, Str(t["label"]),
                ClampQty(t["qty"] is JsonValue q && q.TryGetValue(out double d) ? d : 1),
                Strings(t["variants"]),
                t["addons"] is JsonArray a ? [.. a.Select(Str).OfType<string>()] : [],
                Lists(t["modifiers"]),
                Strings(t["labels"]), Str(t["summary"]));
        }
        return tiles;
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

    private static IReadOnlyDictionary<string, string> Strings(JsonNode? n) =>
        n is JsonObject o
            ? o.Where(p => Str(p.Value) is not null).ToDictionary(p => p.Key, p => Str(p.Value)!, StringComparer.Ordinal)
            : new Dictionary<string, string>();

    private static IReadOnlyDictionary<string, IReadOnlyList<string>> Lists(JsonNode? n) =>
        n is JsonObject o
            ? o.Where(p => p.Value is JsonArray).ToDictionary(p => p.Key,
                p => (IReadOnlyList<string>)[.. ((JsonArray)p.Value!).Select(Str).OfType<string>()], StringComparer.Ordinal)
            : new Dictionary<string, IReadOnlyList<string>>();

    internal static string Format(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
}
