using System.Text.Json.Nodes;

namespace DravaTra.Scale;

/// <summary>The scale in the bridge's device roster (<c>GET /devices</c>).</summary>
public static class ScaleRoster
{
    /// <summary>
    /// Connected when a device with role <c>scale</c> is listed and not offline, NoScale when none is listed
    /// (or all are offline); null when the roster could not be read.
    /// </summary>
    public static ScaleLink? ScaleState(int status, string? body)
    {
        if (status is < 200 or > 299) return null;
        JsonArray? devices;
        try
        {
            var root = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
            devices = root as JsonArray ?? root?["devices"] as JsonArray;
        }
        catch (System.Text.Json.JsonException) { return null; }
        if (devices is null) return null;
        var scales = devices.OfType<JsonObject>().Where(d => Str(d["role"]) == "scale").ToList();
        return scales.Any(d => Str(d["health"]) is not ("offline" or "error")) ? ScaleLink.Connected : ScaleLink.NoScale;
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s.ToLowerInvariant() : null;
}
