using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Catalog;

/// <summary>
/// The screen-layout JSON the web designer saves: <c>{v: 1, base: part, forms: {phone|touch|desktop: part}}</c>, a part
/// being <c>{zones: {zone: [ids]}, hidden: [ids], pad?: {cols, rows}}</c>. Reading is tolerant: whatever does not fit
/// the shape is dropped, an id stands in one zone only (its first), and hidden ids leave the zones.
/// </summary>
public static class PosDesignLayout
{
    /// <summary>The function pad's grid when a part gives none.</summary>
    public const int PadCols = 4, PadRows = 2;

    /// <summary>A layout resolved for a screen: the zones' ids in order, the hidden ids and, per id, the zone it stands in.</summary>
    public sealed record ResolvedLayout(
        IReadOnlyDictionary<string, IReadOnlyList<string>> Zones,
        IReadOnlyList<string> Hidden,
        IReadOnlyDictionary<string, string> Placement);

    /// <summary>The pad a part starts with: 4 columns, 2 rows.</summary>
    public static JsonObject DefaultPad() => new() { ["cols"] = PadCols, ["rows"] = PadRows };

    /// <summary>The layout in its clean shape; null when <paramref name="node"/> is not a layout (no object, no base and no forms).</summary>
    public static JsonObject? SanitizeLayout(JsonNode? node)
    {
        if (node is not JsonObject o) return null;
        var forms = new JsonObject();
        if (o["forms"] is JsonObject f)
            foreach (var (id, part) in f)
                if (PosFormFactors.Parse(id) is not null && part is JsonObject p) forms[id] = SanitizePart(p);
        if (o["base"] is not JsonObject b && forms.Count == 0) return null;
        return new JsonObject
        {
            ["v"] = 1,
            ["base"] = o["base"] is JsonObject bp ? SanitizePart(bp) : SanitizePart(new JsonObject()),
            ["forms"] = forms,
        };
    }

    /// <summary>The part under <paramref name="key"/> (a form id or <c>base</c>); the base part when the form has none.</summary>
    public static JsonObject PartOf(JsonObject layout, string key) =>
        key != "base" && layout["forms"]?[key] is JsonObject form ? form
        : layout["base"] as JsonObject ?? SanitizePart(new JsonObject());

    /// <summary>The part's zones with their ids, in the part's order.</summary>
    public static IEnumerable<(string Zone, IReadOnlyList<string> Ids)> ZoneEntries(JsonObject part)
    {
        if (part["zones"] is not JsonObject zones) yield break;
        foreach (var (zone, ids) in zones)
            if (zone.Length > 0) yield return (zone, ViewJson.Strings(ids));
    }

    /// <summary>The ids the part hides.</summary>
    public static IReadOnlyList<string> HiddenIds(JsonObject part) => ViewJson.Strings(part["hidden"]);

    /// <summary>
    /// A part derived from the older appearance settings, for a location that never saved a layout: the function pad's
    /// commands (<c>functionPad</c>), the more-menu's (<c>ticketMore</c>) and the hidden elements (<c>hiddenElements</c>);
    /// with <paramref name="withPad"/> the default pad grid.
    /// </summary>
    public static JsonObject DerivePart(JsonObject? appearance, bool withPad)
    {
        var zones = new JsonObject();
        foreach (var zone in new[] { "functionPad", "ticketMore", "menuBar" })
            if (appearance?[zone] is JsonArray ids) zones[zone] = ids.DeepClone();
        var part = new JsonObject
        {
            ["zones"] = zones,
            ["hidden"] = appearance?["hiddenElements"] is JsonArray h ? h.DeepClone() : new JsonArray(),
        };
        if (withPad) part["pad"] = DefaultPad();
        return SanitizePart(part);
    }

    /// <summary>
    /// Resolves a part for a screen: keeps the ids <paramref name="supported"/> knows, the first zone of an id wins,
    /// hidden ids leave the zones; catalogue elements not laid anywhere and not hidden go to their default zone
    /// (<paramref name="catalog"/>). <see cref="PosPadMode.Compact"/> drops empty entries of the pad; with
    /// <paramref name="keepEmpty"/> a zone laid empty stays (empty) rather than falling back to its defaults.
    /// </summary>
    public static ResolvedLayout Resolve(JsonObject field, Func<string, bool> supported, PosPadMode mode,
        IReadOnlyList<(string Id, string Zone)>? catalog, bool keepEmpty)
    {
        var hidden = HiddenIds(field).Where(supported).Distinct(StringComparer.Ordinal).ToList();
        var hiddenSet = hidden.ToHashSet(StringComparer.Ordinal);
        var zones = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        var placement = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (zone, ids) in ZoneEntries(field))
        {
            var kept = new List<string>();
            foreach (var id in ids)
            {
                if (id.Length == 0 && mode == PosPadMode.Compact) continue;
                if (!supported(id) || hiddenSet.Contains(id) || !placement.TryAdd(id, zone)) continue;
                kept.Add(id);
            }
            if (kept.Count > 0 || keepEmpty) zones[zone] = kept;
        }
        foreach (var (id, zone) in catalog ?? [])
        {
            if (hiddenSet.Contains(id) || placement.ContainsKey(id) || !supported(id)) continue;
            if (zones.TryGetValue(zone, out var laid) && keepEmpty && laid.Count == 0) continue;
            zones[zone] = [.. zones.GetValueOrDefault(zone) ?? [], id];
            placement[id] = zone;
        }
        return new ResolvedLayout(zones, hidden, placement);
    }

    private static JsonObject SanitizePart(JsonObject p)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var hidden = ViewJson.Strings(p["hidden"]).Where(h => h.Length > 0).Distinct(StringComparer.Ordinal).ToList();
        var zones = new JsonObject();
        foreach (var (zone, ids) in ZoneEntries(p))
        {
            var kept = ids.Where(id => id.Length > 0 && !hidden.Contains(id) && seen.Add(id)).ToList();
            zones[zone] = new JsonArray([.. kept.Select(id => (JsonNode)JsonValue.Create(id)!)]);
        }
        var part = new JsonObject
        {
            ["zones"] = zones,
            ["hidden"] = new JsonArray([.. hidden.Select(id => (JsonNode)JsonValue.Create(id)!)]),
        };
        if (p["pad"] is JsonObject pad && ViewJson.Int(pad["cols"]) is > 0 and var cols && ViewJson.Int(pad["rows"]) is > 0 and var rows)
            part["pad"] = new JsonObject
            {
                ["cols"] = Math.Min(cols, 8), ["rows"] = Math.Min(rows, 6),
                ["slot"] = ViewJson.Str(pad["slot"]), ["large"] = ViewJson.Bool(pad["large"]) ?? false,
            };
        if (p["lists"] is JsonObject lists) part["lists"] = lists.DeepClone();
        if (p["geometry"] is JsonObject geometry) part["geometry"] = geometry.DeepClone();
        return part;
    }
}
