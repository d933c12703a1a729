/*
 * Saves a quick-menu edit as a patch stamped with a revision. SaveAsync reads the location's
 * settings file, normalizes its tabs and tiles, lets the caller's edit work on them, and keeps
 * only the sections that changed. A non-empty patch goes out through send. Only once send returns
 * true does applied hear of the new revision and a local copy of the file get rebuilt from the
 * patch. Every earlier exit returns just a result kind.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using Garvora.Core.Storage;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// Writes the quick menu into a location's view settings (<c>appearance.quickMenuTabs</c> and <c>appearance.quickTiles</c>):
/// the file is read from the data bucket, the edit is worked out from what it holds now, and the change goes to the cloud
/// as a <c>pos.settings.patch</c> frame on the socket. A removed tile is sent as null. The written file's text comes back
/// so the screen can apply it at once; <paramref name="applied"/> hears of each revision written.
/// </summary>
public sealed class PosQuickMenuWriter(IS3Storing storage, Func<string> bucket, Func<string, CancellationToken, Task<bool>>? send,
    Action<string, int>? applied)
{
    /// <summary>
    /// Each failure returns a QuickMenuSaveKind with no file text. Once the edit has run, its
    /// Placed result travels along.
    /// </summary>
    public async Task<QuickMenuSave> SaveAsync(string path, string locationId,
        Func<IReadOnlyList<IReadOnlyList<string>>, IReadOnlyDictionary<string, PosQuickTile>, QuickMenuEdit> edit, CancellationToken ct)
    {
        JsonObject file;
        try
        {
            // A root that is not a JSON object is thrown as JsonException, so the last catch turns
            // it into Error. The catches are tried in order: a HttpRequestException with no status
            // is Offline, 401 or 403 is NoRights, and anything else is Error.
            file = JsonNode.Parse(await storage.DownloadTextAsync(bucket(), path, ct).ConfigureAwait(false)) as JsonObject
                ?? throw new JsonException("settings are not an object");
        }
        catch (FileNotFoundException) { return Of(QuickMenuSaveKind.NoKey); }
        catch (HttpRequestException e) when (e.StatusCode is null) { return Of(QuickMenuSaveKind.Offline); }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized) { return Of(QuickMenuSaveKind.NoRights); }
        catch (Exception e) when (e is HttpRequestException or IOException or JsonException) { return Of(QuickMenuSaveKind.Error); }

        var appearance = file["appearance"] as JsonObject;
        // Tab entries that are not arrays count as empty, and elements that are not strings are
        // dropped. Tabs then pads or cuts the list to five, which lets the comparison below index
        // tabs[i] for every new tab.
        var tabs = PosQuickTileSave.Tabs(appearance?["quickMenuTabs"] is JsonArray stored
            ? [.. stored.Select(t => (IReadOnlyList<string>)[.. (t as JsonArray ?? []).Select(e => e is JsonValue v && v.TryGetValue(out string? s) ? s : null).OfType<string>()])]
            : []);
        var tiles = PosQuickTiles.Read(appearance?["quickTiles"]);
        var change = edit(tabs, tiles);
        if (change.Refused is { } refused) return new QuickMenuSave(QuickMenuSaveKind.Refused, null, null, refused, change.Placed, null);

        // A missing or non-integer rev reads as 0. It goes out as baseRev, and the saved copy gets
        // rev + 1.
        var rev = file["rev"] is JsonValue r && r.TryGetValue(out int n) ? n : 0;
        var patch = new JsonObject();
        var newTabs = PosQuickTileSave.Tabs(change.Tabs);
        // Tabs are compared one by one with ordinal equality; any difference sends all five tabs
        // whole.
        if (!newTabs.Select((t, i) => t.SequenceEqual(tabs[i], StringComparer.Ordinal)).All(same => same))
            patch["quickMenuTabs"] = new JsonArray([.. newTabs.Select(t => (JsonNode)new JsonArray([.. t.Select(e => (JsonNode?)e)]))]);
        if (change.Tiles is { } next && TilesPatch(tiles, next) is { Count: > 0 } tilesPatch) patch["quickTiles"] = tilesPatch;
        IReadOnlyList<string> sections = [.. patch.Select(p => p.Key)];
        // When no section changed, nothing is sent. The result is Saved, with no file text and the
        // current revision.
        if (sections.Count == 0) return new QuickMenuSave(QuickMenuSaveKind.Saved, null, sections, null, change.Placed, rev);
        if (send is null) return Of(QuickMenuSaveKind.Offline, change.Placed);

        // The patch is deep-cloned into the frame because a JsonNode can have only one parent, and
        // patch is walked again below.
        var frame = new JsonObject
        {
            ["type"] = "pos.settings.patch",
            ["data"] = new JsonObject
            {
                ["file"] = "pos-settings", ["key"] = path, ["locationId"] = locationId, ["baseRev"] = rev,
                ["patch"] = new JsonObject { ["appearance"] = patch.DeepClone() },
            },
        };
        if (!await send(frame.ToJsonString(), ct).ConfigureAwait(false)) return Of(QuickMenuSaveKind.Offline, change.Placed);
        // Reached only when send returned true; applied hears rev + 1 for the location.
        applied?.Invoke(locationId, rev + 1);

        // The copy is built on a clone, so the downloaded object stays as it was. Tab lists are
        // replaced whole, while quickTiles is merged tile by tile, with null removing a tile.
        // Example: tiles {a, b} edited to {b, c} give the patch {a: null, c: {…}}, and the copy
        // then holds b and c.
        var written = (JsonObject)file.DeepClone();
        var a = written["appearance"] as JsonObject ?? (JsonObject)(written["appearance"] = new JsonObject());
        foreach (var (key, value) in patch)
        {
            if (key != "quickTiles") { a[key] = value!.DeepClone(); continue; }
            var target = a["quickTiles"] as JsonObject ?? (JsonObject)(a["quickTiles"] = new JsonObject());
            foreach (var (id, tile) in (JsonObject)value!)
                if (tile is null) target.Remove(id); else target[id] = tile.DeepClone();
        }
        written["rev"] = rev + 1;
        return new QuickMenuSave(QuickMenuSaveKind.Saved, written.ToJsonString(), sections, null, change.Placed, rev + 1);
    }

    private static QuickMenuSave Of(QuickMenuSaveKind kind, PosQuickTilePlaced? placed = null) => new(kind, null, null, null, placed, null);

    // The tiles that changed, as the file keeps them; a tile gone is null (merge-patch removal).
    private static JsonObject TilesPatch(IReadOnlyDictionary<string, PosQuickTile> before, IReadOnlyDictionary<string, PosQuickTile> after)
    {
        var patch = new JsonObject();
        // Tiles missing from after enter the patch first, as null.
        foreach (var id in before.Keys.Where(id => !after.ContainsKey(id))) patch[id] = null;
        foreach (var (id, tile) in after)
        {
            var json = TileJson(tile);
            // The old tile is serialized the same way before DeepEquals. Only new or differing
            // tiles enter the patch; unchanged ones are left out.
            if (!before.TryGetValue(id, out var old) || !JsonNode.DeepEquals(TileJson(old), json)) patch[id] = json;
        }
        return patch;
    }

    /// <summary>
    /// The shape a tile is stored in. A null label or summary is written as JSON null.
    /// </summary>
    private static JsonObject TileJson(PosQuickTile t) => new()
    {
        ["itemId"] = t.ItemId, ["label"] = t.Label, ["qty"] = t.Quantity,
        ["variants"] = new JsonObject([.. t.Variants.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)p.Value))]),
        ["addons"] = new JsonArray([.. t.Addons.Select(x => (JsonNode?)x)]),
        ["modifiers"] = new JsonObject([.. t.Modifiers.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)new JsonArray([.. p.Value.Select(x => (JsonNode?)x)])))]),
        ["labels"] = new JsonObject([.. t.Labels.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)p.Value))]),
        ["summary"] = t.Summary,
    };
}
