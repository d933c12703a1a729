using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.Bill;

namespace Garvora.Print.Bridge;

/// <summary>
/// The fiscal registers (KKT) the bridges report: devices whose role is <c>fiscal</c>,
/// <c>fiscal_printer</c> or <c>kkt</c>, named by their name, else model, else id.
/// </summary>
public static class FiscalPrint
{
    /// <summary>The registers in this register's bridge's <c>GET /devices</c> answer.</summary>
    public static IReadOnlyList<FiscalKkt> Kkts(JsonNode? devices) =>
        KktsOf(devices, Str(devices as JsonObject, "bridgeId") ?? Str(devices as JsonObject, "deviceId"), false);

    /// <summary>
    /// The location's registers from the account's <c>GET /bridge/account</c> reply: the inventory
    /// (<c>inventory</c>, or <c>inventoryJson</c> text) of every bridge serving the location; a bridge
    /// that is offline marks its registers offline. A bridge whose inventory does not read is skipped.
    /// </summary>
    public static IReadOnlyList<FiscalKkt> KktsFromInventory(JsonNode? reply, string locationId)
    {
        var bridges = reply as JsonArray ?? (reply as JsonObject)?["bridges"] as JsonArray;
        var result = new List<FiscalKkt>();
        foreach (var b in bridges?.OfType<JsonObject>() ?? [])
        {
            var locations = (b["locations"] as JsonArray)?.Select(n => n is JsonValue v && v.TryGetValue(out string? s) ? s : null) ?? [];
            if (Str(b, "locationId") != locationId && !locations.Contains(locationId)) continue;
            var inventory = b["inventory"];
            if (inventory is null && Str(b, "inventoryJson") is { } text)
            {
                try { inventory = JsonNode.Parse(text); }
                catch (JsonException) { continue; }
            }
            var online = b["online"] is JsonValue on && on.TryGetValue(out bool up) && up;
            result.AddRange(KktsOf(inventory, Str(b, "id"), !online));
        }
        return result;
    }

    private static List<FiscalKkt> KktsOf(JsonNode? devices, string? bridgeId, bool bridgeOffline) =>
        ((devices as JsonObject)?["devices"] ?? devices) is JsonArray list
            ? list.OfType<JsonObject>()
                .Where(d => (Str(d, "id") ?? Str(d, "deviceId")) is not null
                            && Str(d, "role")?.ToLowerInvariant() is "fiscal" or "fiscal_printer" or "fiscal-printer" or "kkt")
                .Select(d =>
                {
                    var id = Str(d, "id") ?? Str(d, "deviceId")!;
                    return new FiscalKkt(id, Str(d, "name") ?? Str(d, "model") ?? id, bridgeId, bridgeOffline || Offline(d));
                })
                .ToList()
            : [];

    private static bool Offline(JsonObject d) =>
        d["online"] is JsonValue v && v.TryGetValue(out bool on) ? !on : Str(d, "health") is "error" or "offline";

    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue(out string? s) && !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;
}
