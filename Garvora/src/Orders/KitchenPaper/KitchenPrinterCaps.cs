using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>What a kitchen printer can do, as the bridge lists it under <c>caps</c> (<c>print.copies</c>, <c>print.rotate</c>).</summary>
public sealed class KitchenPrinterCaps(IReadOnlySet<string> caps)
{
    public bool Has(string cap) => caps.Contains(cap);

    /// <summary>
    /// The caps of the target printer in the bridge's <c>GET /devices</c> answer (<c>{"devices": [...]}</c> or the
    /// bare list): the device with <paramref name="deviceId"/>, else the first one with <paramref name="role"/>.
    /// Null when the list has no such printer.
    /// </summary>
    public static KitchenPrinterCaps? FromDevices(JsonNode? devices, string? deviceId, string role)
    {
        var list = ((devices as JsonObject)?["devices"] ?? devices) as JsonArray;
        var all = list?.OfType<JsonObject>().ToList() ?? [];
        var d = string.IsNullOrEmpty(deviceId)
            ? all.FirstOrDefault(o => Str(o, "role") == role)
            : all.FirstOrDefault(o => Str(o, "id") == deviceId || Str(o, "deviceId") == deviceId);
        if (d is null) return null;
        var caps = OrdersJson.DeviceCaps(d);
        return new KitchenPrinterCaps(caps);
    }

    private static string? Str(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out string? s) ? s : null;
}
