using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Orders.Signals;

/// <summary>The live order draft the register shows on the kitchen screens before the order is sent.</summary>
public static class PosKdsLiveDraft
{
    public const int DefaultDebounceMs = 400;

    /// <summary>The cloud socket frame of a draft: <c>{"type":"kds.draft","data":draft}</c>.</summary>
    public static string Frame(JsonObject draft) =>
        new JsonObject { ["type"] = "kds.draft", ["data"] = draft.DeepClone() }.ToJsonString();

    /// <summary>
    /// The <c>liveDraft</c> part of the KDS settings (<c>{enabled, debounceMs}</c>, 100–5000 ms); off when the
    /// settings do not have it, null when the text is not JSON.
    /// </summary>
    public static KdsDraftConfig? ParseConfig(string text)
    {
        JsonObject? root;
        try { root = JsonNode.Parse(text) as JsonObject; }
        catch (JsonException) { return null; }
        var o = root?["liveDraft"] as JsonObject;
        var on = o?["enabled"] is JsonValue v && v.TryGetValue(out bool b) && b;
        var ms = OrdersJson.Num(o?["debounceMs"]) is { } d ? (int)Math.Clamp(d, 100, 5000) : DefaultDebounceMs;
        return new KdsDraftConfig(on, ms);
    }
}
