using System.Text.Json.Nodes;
using DravaTra.Catalog;

namespace DravaTra.Print;

/// <summary>
/// Resolves a document's settings from the view file's <c>printDocs</c> levels — <c>master[kind]</c>,
/// <c>workspaces[ws][kind]</c>, <c>pages[page][kind]</c>, <c>stations[device][kind]</c> — each merged over the wider
/// one on top of the catalog defaults, one-time settings last; objects merge key by key, other values replace.
/// </summary>
public static class PosPrintDocResolver
{
    /// <summary>The view file as the document settings read and write it whole; empty when the view came from defaults.</summary>
    public static JsonObject FileOf(PosViewSettings view) => view.File?.DeepClone() as JsonObject ?? new JsonObject();

    public static PrintDocResolved Resolve(string kind, JsonObject file, PrintDocResolveContext ctx)
    {
        var docs = file["printDocs"] as JsonObject;
        var merged = new JsonObject();
        var from = new Dictionary<string, string>(StringComparer.Ordinal);
        Merge(merged, PosPrintDocCatalog.Current.Defaults(kind), "default", "", from);
        foreach (var (name, layer) in Layers(docs, kind, ctx.WorkspaceId, ctx.PageId, ctx.DeviceId))
            Merge(merged, layer, name, "", from);
        if (ctx.OneTime is { } once) Merge(merged, once, "oneTime", "", from);
        return new PrintDocResolved(kind, new PrintDocEffective(merged), from);
    }

    /// <summary>The levels that hold their own settings for <paramref name="kind"/>, widest first.</summary>
    public static IReadOnlyList<PrintDocLevel> Overrides(string kind, JsonObject file, string? workspaceId, string? deviceId) =>
        Layers(file["printDocs"] as JsonObject, kind, workspaceId, null, deviceId)
            .Select(l => l.Name switch { "master" => PrintDocLevel.Master, "workspace" => PrintDocLevel.Workspace, _ => PrintDocLevel.Station })
            .ToList();

    /// <summary>An image of the file's library (<c>printDocs.images[ref] = {png, width, height}</c> or the base64 text itself); <paramref name="fallbackPng"/> when the library lacks it.</summary>
    public static PrintDocImage Image(string reference, JsonObject file, string? fallbackPng)
    {
        var node = file["printDocs"]?["images"]?[reference];
        return node switch
        {
            JsonObject o => new PrintDocImage(reference, PrintDocEffective.Str(o["png"]) ?? fallbackPng, PrintDocEffective.Int(o["width"]), PrintDocEffective.Int(o["height"])),
            _ => new PrintDocImage(reference, PrintDocEffective.Str(node) ?? fallbackPng, null, null),
        };
    }

    /// <summary>The header and footer lines for <paramref name="channel"/>: <c>byChannel[channel]</c> where set, else the plain ones.</summary>
    public static (IReadOnlyList<string> Header, IReadOnlyList<string> Footer) Texts(PrintDocEffective eff, string? channel)
    {
        var json = eff.ToJson();
        var own = channel is null ? null : json["byChannel"]?[channel] as JsonObject;
        return (Lines(own?["header"] ?? json["header"]), Lines(own?["footer"] ?? json["footer"]));
    }

    private static IReadOnlyList<string> Lines(JsonNode? n) => n switch
    {
        JsonArray a => a.Select(PrintDocEffective.Str).OfType<string>().ToList(),
        _ => PrintDocEffective.Str(n)?.Split('\n').Select(l => l.TrimEnd('\r')).ToList() ?? [],
    };

    private static IEnumerable<(string Name, JsonObject Layer)> Layers(JsonObject? docs, string kind, string? ws, string? page, string? device)
    {
        if (docs?["master"]?[kind] is JsonObject m) yield return ("master", m);
        if (ws is not null && docs?["workspaces"]?[ws]?[kind] is JsonObject w) yield return ("workspace", w);
        if (page is not null && docs?["pages"]?[page]?[kind] is JsonObject p) yield return ("page", p);
        if (device is not null && docs?["stations"]?[device]?[kind] is JsonObject s) yield return ("station", s);
    }

    private static void Merge(JsonObject into, JsonObject from, string level, string prefix, Dictionary<string, string> provenance)
    {
        foreach (var (key, value) in from)
        {
            var path = prefix + key;
            if (value is JsonObject o)
            {
                if (into[key] is not JsonObject existing) into[key] = existing = new JsonObject();
                Merge(existing, o, level, path + ".", provenance);
            }
            else
            {
                into[key] = value?.DeepClone();
                provenance[path] = level;
            }
        }
    }
}
