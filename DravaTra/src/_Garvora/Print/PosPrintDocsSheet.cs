using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Print;
using Garvora.Core.Json;

namespace Garvora.Print;

/// <summary>
/// A4 "sheet" printing of a document. The document's settings are read from the view file's
/// <c>printDocs</c> levels — <c>master</c>, <c>workspaces[ws]</c>, <c>pages[page]</c>,
/// <c>stations[device]</c>, each keyed by document kind, the narrower merged over the wider and
/// one-time settings on top. The cloud renders the PDF (<c>POST /admin/crm/pos-sheet</c>); the
/// bridge prints it (<c>POST /print/sheet</c>, deduplicated by its post id), else the operating
/// system does.
/// </summary>
public static class PosPrintDocsSheet
{
    /// <summary>How a sheet print ended: <c>printed</c>, <c>queued</c> (the bridge holds it) or <c>failed</c> with a code.</summary>
    public sealed record SheetOutcome(string Outcome, string? Code = null)
    {
        public bool Printed => Outcome == "printed";
        public bool Queued => Outcome == "queued";
    }

    /// <summary>
    /// The document <paramref name="kind"/> resolved for the context: <c>{kind, paper, sheetKind,
    /// template, effective}</c>, <c>paper</c> defaulting to <c>sheet</c> for wholesale businesses and
    /// <c>tape</c> otherwise. <paramref name="legacy"/> settings lie under the master level. Null when no
    /// level has the kind.
    /// </summary>
    public static JsonObject? Resolve(string kind, JsonObject file, PrintDocResolveContext ctx, string? businessType, JsonObject? legacy)
    {
        var docs = file["printDocs"] as JsonObject;
        var layers = new List<JsonObject?>
        {
            legacy,
            docs?["master"]?[kind] as JsonObject,
            ctx.WorkspaceId is { } ws ? docs?["workspaces"]?[ws]?[kind] as JsonObject : null,
            ctx.PageId is { } page ? docs?["pages"]?[page]?[kind] as JsonObject : null,
            ctx.DeviceId is { } dev ? docs?["stations"]?[dev]?[kind] as JsonObject : null,
        };
        if (layers.All(l => l is null)) return null;
        layers.Add(ctx.OneTime);
        var effective = new JsonObject();
        foreach (var layer in layers.OfType<JsonObject>()) Merge(effective, layer);
        var paper = Str(effective["paper"]) ?? (string.Equals(businessType, "wholesale", StringComparison.OrdinalIgnoreCase) ? "sheet" : "tape");
        return new JsonObject
        {
            ["kind"] = kind,
            ["paper"] = paper,
            ["sheetKind"] = Str(effective["sheetKind"]) ?? kind,
            ["template"] = effective["template"]?.DeepClone(),
            ["effective"] = effective,
        };
    }

    /// <summary>What the sheet shows: the receipt as data, the sheet kind and the currency.</summary>
    public static JsonObject SnapshotOf(Receipt rc, string sheetKind, string? currency) => new()
    {
        ["kind"] = sheetKind,
        ["currency"] = currency,
        ["receipt"] = JsonSerializer.SerializeToNode(rc, GarvoraJson.Options),
    };

    /// <summary>The effective settings for the render, with the channel and every code text filled from <paramref name="vars"/>.</summary>
    public static JsonObject SettingsOf(JsonObject resolved, string? channel, PrintCodeVars vars)
    {
        var settings = resolved["effective"]?.DeepClone() as JsonObject ?? new JsonObject();
        settings["channel"] = channel;
        if (settings["codes"] is JsonArray codes)
            foreach (var code in codes.OfType<JsonObject>())
                foreach (var name in new[] { "value", "caption" })
                    if (Str(code[name]) is { } text) code[name] = vars.Fill(text);
        return settings;
    }

    /// <summary>The images the sheet needs: the logo (base64 PNG) and each image the settings name, from the file's <c>printDocs.images</c>.</summary>
    public static JsonObject AssetsOf(JsonObject resolved, JsonObject file, string? logoPng)
    {
        var images = new JsonObject();
        var library = file["printDocs"]?["images"] as JsonObject;
        foreach (var reference in (resolved["effective"]?["images"] as JsonArray)?.Select(Str).OfType<string>() ?? [])
            if (library?[reference] is { } image) images[reference] = image.DeepClone();
        return new JsonObject { ["logo"] = logoPng, ["images"] = images };
    }

    public static JsonObject PdfRequest(string userId, string locationId, JsonObject snapshot, JsonObject settings, string? lang, JsonObject assets) => new()
    {
        ["userId"] = userId,
        ["locationId"] = locationId,
        ["lang"] = lang,
        ["snapshot"] = snapshot.DeepClone(),
        ["settings"] = settings.DeepClone(),
        ["assets"] = assets.DeepClone(),
    };

    /// <summary>The PDF in the render's answer (<c>pdf</c> as base64, or the answer itself); null when it is missing or not a PDF.</summary>
    public static byte[]? PdfOf(JsonNode? reply)
    {
        var text = Str(reply) ?? Str(reply?["pdf"]);
        if (text is null) return null;
        try
        {
            var bytes = Convert.FromBase64String(text);
            return bytes.AsSpan().StartsWith("%PDF"u8) ? bytes : null;
        }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// Prints a resolved sheet: the PDF is rendered, then sent to the bridge under the post id
    /// <c>{device}:{receipt}:{sheetKind}:{epoch}</c> (a resend of the same press is one job); with no
    /// bridge the system prints it. Failure codes: <c>not_sheet</c> (the document is not a sheet),
    /// <c>no_pdf</c>, <c>system_print</c>, or the bridge's error.
    /// </summary>
    public static async Task<SheetOutcome> PrintAsync(JsonObject resolved, string deviceId, int epoch, string receiptId,
        Func<CancellationToken, Task<byte[]?>> pdf,
        Func<JsonObject, CancellationToken, Task<(int Status, JsonNode? Ok)?>> bridgeSheet,
        Func<byte[], string, int, CancellationToken, Task<bool>> systemPrint,
        CancellationToken ct)
    {
        if (Str(resolved["paper"]) != "sheet") return new SheetOutcome("failed", "not_sheet");
        var sheetKind = Str(resolved["sheetKind"]) ?? "sheet";
        var bytes = await pdf(ct).ConfigureAwait(false);
        if (bytes is null) return new SheetOutcome("failed", "no_pdf");
        var effective = resolved["effective"] as JsonObject;
        var copies = effective?["copies"] is JsonValue c && c.TryGetValue<int>(out var n) ? Math.Clamp(n, 1, 99) : 1;
        var name = $"{sheetKind}-{receiptId}";
        var reply = await bridgeSheet(new JsonObject
        {
            ["postId"] = $"{deviceId}:{receiptId}:{sheetKind}:{epoch}",
            ["name"] = name,
            ["copies"] = copies,
            ["printer"] = effective?["printer"]?.DeepClone(),
            ["pdf"] = Convert.ToBase64String(bytes),
        }, ct).ConfigureAwait(false);
        if (reply is not { } r)
            return await systemPrint(bytes, name, copies, ct).ConfigureAwait(false)
                ? new SheetOutcome("printed")
                : new SheetOutcome("failed", "system_print");
        if (r.Status is >= 200 and < 300)
            return r.Ok?["queued"] is JsonValue q && q.TryGetValue<bool>(out var queued) && queued
                ? new SheetOutcome("queued")
                : new SheetOutcome("printed");
        return new SheetOutcome("failed", Str(r.Ok?["error"]) ?? $"http_{r.Status}");
    }

    private static void Merge(JsonObject into, JsonObject from)
    {
        foreach (var (key, value) in from)
        {
            if (value is JsonObject o && into[key] is JsonObject existing) Merge(existing, o);
            else into[key] = value?.DeepClone();
        }
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
