/*
 * Reads the location's settings file from the data bucket, applies the queued category-order edits
 * to its stored map, and sends only an appearance patch through the socket callback, with the
 * revision it read as the base. Every outcome comes back as a CategoryOrderSave kind instead of an
 * exception. No callback, no connection or a refused send gives Local. A missing file gives
 * NoFile, 401/403 gives NoRights, and other read or parse failures give Error.
 * PosCategoryOrderSync drops the queued edits only when the result reports Done.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Service.Arrange;
using Garvora.Core.Storage;

namespace Garvora.Orders.Hall;

/// <summary>
/// Writes category-order edits into a location's view settings (<c>appearance.categoryOrder</c>; a reset that takes
/// the tiles along also empties <c>appearance.tileOrder</c>). The file is read from the data bucket; the change goes
/// to the cloud as a <c>pos.settings.patch</c> frame on the socket, based on the revision read.
/// </summary>
public sealed class PosCategoryOrderWriter(IS3Storing storage, Func<string> bucket, Func<string, CancellationToken, Task<bool>>? send)
{
    /// <summary>
    /// The edits are applied in list order, oldest first. On success the returned revision is the
    /// revision read plus one.
    /// </summary>
    public async Task<CategoryOrderSave> WriteAsync(string path, string locationId, IReadOnlyList<CategoryOrderChange> edits,
        CancellationToken ct)
    {
        // With no send callback, nothing could reach the cloud, so storage is not even read.
        if (send is null) return new(CategoryOrderSaveKind.Local, null, null);
        JsonObject file;
        try
        {
            // A top level that parses to something other than an object (an array, a number, null)
            // is turned into a JsonException so it ends in the Error case. The catch order
            // matters: a request with no status code (no response) counts as Local before the
            // general Error catch.
            file = JsonNode.Parse(await storage.DownloadTextAsync(bucket(), path, ct).ConfigureAwait(false)) as JsonObject
                ?? throw new JsonException("not an object");
        }
        catch (FileNotFoundException) { return new(CategoryOrderSaveKind.NoFile, null, null); }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized)
        { return new(CategoryOrderSaveKind.NoRights, null, e.Message); }
        catch (HttpRequestException e) when (e.StatusCode is null) { return new(CategoryOrderSaveKind.Local, null, e.Message); }
        catch (Exception e) when (e is HttpRequestException or JsonException or IOException)
        { return new(CategoryOrderSaveKind.Error, null, e.Message); }

        var appearance = file["appearance"] as JsonObject;
        var before = Read(appearance?["categoryOrder"]);
        var after = edits.Aggregate(before, (map, e) => e.ApplyTo(map));
        // Tiles are emptied only when some edit is a reset that takes them along and the stored
        // tileOrder has entries, so an already empty list sends nothing.
        var tiles = edits.Any(e => e.Reset && e.TileOrder) && appearance?["tileOrder"] is JsonArray { Count: > 0 };
        // A missing or non-integer rev counts as 0.
        var rev = file["rev"] is JsonValue r && r.TryGetValue(out int n) ? n : 0;
        // When the map ends up unchanged, nothing is sent and the read revision is returned.
        if (!tiles && Same(before, after)) return new(CategoryOrderSaveKind.Unchanged, rev, null);

        // The patch carries the whole map the edits produced, each parent id with its child ids as
        // a JSON array.
        var patch = new JsonObject { ["categoryOrder"] = new JsonObject(after.Select(p =>
            KeyValuePair.Create(p.Key, (JsonNode?)new JsonArray([.. p.Value.Select(id => (JsonNode?)id)])))) };
        if (tiles) patch["tileOrder"] = new JsonArray();
        var frame = new JsonObject
        {
            ["type"] = "pos.settings.patch",
            ["data"] = new JsonObject
            {
                ["file"] = "pos-settings", ["key"] = path, ["locationId"] = locationId, ["baseRev"] = rev,
                ["patch"] = new JsonObject { ["appearance"] = patch },
            },
        };
        try
        {
            // A send that returns false is treated like no connection, and no new revision is
            // claimed.
            return await send(frame.ToJsonString(), ct).ConfigureAwait(false)
                ? new(CategoryOrderSaveKind.Saved, rev + 1, null)
                : new(CategoryOrderSaveKind.Local, null, null);
        }
        catch (Exception e) when (e is IOException or HttpRequestException or InvalidOperationException)
        { return new(CategoryOrderSaveKind.Local, null, e.Message); }
    }

    /// <summary>
    /// Values that are not arrays are skipped, and null items are dropped: {"a":["x",null],"b":5}
    /// reads as a → [x].
    /// </summary>
    private static IReadOnlyDictionary<string, IReadOnlyList<string>> Read(JsonNode? node) =>
        node is JsonObject o
            ? o.Where(p => p.Value is JsonArray).ToDictionary(p => p.Key,
                p => (IReadOnlyList<string>)[.. ((JsonArray)p.Value!).Select(x => x?.ToString()).OfType<string>()], StringComparer.Ordinal)
            : new Dictionary<string, IReadOnlyList<string>>();

    /// <summary>
    /// Order-sensitive: the same children in another order count as a change.
    /// </summary>
    private static bool Same(IReadOnlyDictionary<string, IReadOnlyList<string>> a, IReadOnlyDictionary<string, IReadOnlyList<string>> b) =>
        a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var v) && v.SequenceEqual(p.Value));
}
