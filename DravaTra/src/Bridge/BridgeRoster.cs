using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Bridge;

/// <summary>The local bridge's device roster (<c>GET /devices</c>), or why it could not be read.</summary>
public abstract record BridgeRoster
{
    private BridgeRoster() { }

    public sealed record Ok(IReadOnlyList<BridgeRosterDevice> Devices) : BridgeRoster;

    public sealed record Unavailable(string Reason) : BridgeRoster;

    /// <summary>
    /// Reads <c>{"devices":[{"name","role","model","health","message"}]}</c>. Unknown roles read as
    /// <see cref="BridgeDeviceRole.Printer"/>, unknown health as <see cref="BridgeDeviceHealth.Warning"/>;
    /// a body that is not such an object is <see cref="Unavailable"/>.
    /// </summary>
    public static BridgeRoster Parse(string raw)
    {
        try
        {
            if (JsonNode.Parse(raw) is not JsonObject o || o["devices"] is not JsonArray list) return new Unavailable("bad roster");
            var devices = list.OfType<JsonObject>().Select(d => new BridgeRosterDevice(
                Str(d, "name") ?? Str(d, "id") ?? "?",
                Enum.TryParse<BridgeDeviceRole>(Str(d, "role")?.Replace("-", "").Replace("_", ""), true, out var role) ? role : BridgeDeviceRole.Printer,
                Str(d, "model"),
                Enum.TryParse<BridgeDeviceHealth>(Str(d, "health"), true, out var h) ? h : BridgeDeviceHealth.Warning,
                Str(d, "message"))).ToList();
            return new Ok(devices);
        }
        catch (JsonException ex) { return new Unavailable(ex.Message); }
    }

    private static string? Str(JsonObject o, string name) =>
        o[name] is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
