using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Orders;

/// <summary>Reads JSON numbers whether the node was parsed or built in code (an int node does not read as double directly).</summary>
internal static class OrdersJson
{
    public static double? Num(JsonNode? node) =>
        node is JsonValue v && v.GetValueKind() == JsonValueKind.Number
        && double.TryParse(v.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    /// <summary>What a bridge device can do: the strings of its <c>caps</c> (else <c>capabilities</c>) list.</summary>
    public static HashSet<string> DeviceCaps(JsonObject device) =>
        ((device["caps"] ?? device["capabilities"]) as JsonArray)?.Select(n => n is JsonValue v && v.TryGetValue(out string? s) ? s : null)
            .OfType<string>().ToHashSet(StringComparer.Ordinal) ?? [];
}
