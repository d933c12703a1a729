using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Storage;
using Garvora.Orders.Hall;

namespace DravaTra.OrderKitchen;

/// <summary>How a tile-order save ended and, when saved, the settings revision it made.</summary>
public sealed record PosTileOrderSave(TileOrderSaveKind Kind, int? Rev);

/// <summary>
/// Writes the hand-arranged tile order into a location's view settings (<c>appearance.tileOrder</c>): the file is read
/// from the data bucket for its revision, and the change goes to the cloud as a <c>pos.settings.patch</c> frame on the
/// socket (a socket that is down counts as offline; no socket at all keeps it pending here). <paramref name="localOnly"/> true keeps the order on this register (the person may not publish it);
/// <paramref name="applied"/> hears of each revision written. Failures other than a lost connection throw.
/// </summary>
public sealed class PosTileOrderWriter(IS3Storing storage, Func<string> bucket, Func<string, CancellationToken, Task<bool>>? send,
    Func<bool>? localOnly, Action<string, int>? applied)
{
    public async Task<PosTileOrderSave> SaveAsync(string path, string locationId, IReadOnlyList<string> order, CancellationToken ct)
    {
        if (localOnly?.Invoke() == true) return new(TileOrderSaveKind.LocalOnly, null);
        if (send is null) return new(TileOrderSaveKind.LocalPending, null);
        JsonObject file;
        try
        {
            file = JsonNode.Parse(await storage.DownloadTextAsync(bucket(), path, ct).ConfigureAwait(false)) as JsonObject
                ?? throw new JsonException("settings are not an object");
        }
        catch (HttpRequestException e) when (e.StatusCode is null) { return new(TileOrderSaveKind.Offline, null); }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized)
        { return new(TileOrderSaveKind.LocalOnly, null); }

        var rev = file["rev"] is JsonValue r && r.TryGetValue(out int n) ? n : 0;
        var now = (file["appearance"]?["tileOrder"] as JsonArray)?.Select(x => x?.ToString()).OfType<string>() ?? [];
        if (now.SequenceEqual(order, StringComparer.Ordinal)) return new(TileOrderSaveKind.Saved, rev);

        var frame = new JsonObject
        {
            ["type"] = "pos.settings.patch",
            ["data"] = new JsonObject
            {
                ["file"] = "pos-settings", ["key"] = path, ["locationId"] = locationId, ["baseRev"] = rev,
                ["patch"] = new JsonObject
                {
                    ["appearance"] = new JsonObject { ["tileOrder"] = new JsonArray([.. order.Select(id => (JsonNode?)id)]) },
                },
            },
        };
        if (!await send(frame.ToJsonString(), ct).ConfigureAwait(false)) return new(TileOrderSaveKind.Offline, null);
        applied?.Invoke(locationId, rev + 1);
        return new(TileOrderSaveKind.Saved, rev + 1);
    }
}
