using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Hotel;
using Garvora.Core.Json;

namespace Garvora.Core.Models;

/// <summary>
/// The hotel folios file of the account: <c>{"folios": [...]}</c> (or a bare array, or arrays
/// keyed by location id), each folio with its <c>locationId</c> and <c>status</c>.
/// </summary>
public static class PosFoliosFile
{
    /// <summary>The open folios (status missing or "open") of <paramref name="locationId"/>, in file order; unreadable entries are skipped.</summary>
    public static IReadOnlyList<PosFolio> OpenAt(JsonNode? file, string locationId)
    {
        var entries = file switch
        {
            JsonArray a => a.Select(e => (e, (string?)null)),
            JsonObject o when o["folios"] is JsonArray a => a.Select(e => (e, (string?)null)),
            JsonObject o => o.Where(p => p.Value is JsonArray).SelectMany(p => ((JsonArray)p.Value!).Select(e => (e, (string?)p.Key))),
            _ => [],
        };
        var res = new List<PosFolio>();
        foreach (var (node, keyLoc) in entries)
        {
            if (node is not JsonObject f) continue;
            var loc = Text(f["locationId"]) ?? keyLoc;
            var status = Text(f["status"]) ?? "open";
            if (loc != locationId || !status.Equals("open", StringComparison.OrdinalIgnoreCase)) continue;
            try
            {
                if (f.Deserialize<PosFolio>(GarvoraJson.Options) is { Id.Length: > 0 } folio) res.Add(folio);
            }
            catch (JsonException) { continue; }
        }
        return res;
    }

    private static string? Text(JsonNode? v) => v is JsonValue j && j.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
