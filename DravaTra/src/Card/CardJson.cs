/*
 * Reads bridge JSON without throwing: Parse yields an object or null, and each reader maps absent,
 * mistyped or empty values to null.
 */
using System.Text.Json.Nodes;

namespace DravaTra.Card;

/// <summary>Lenient reads of bridge JSON values: a missing or wrongly typed value is null.</summary>
internal static class CardJson
{
    public static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    public static bool? Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    public static long? Long(JsonNode? n)
    {
        if (n is not JsonValue v) return null;
        if (v.TryGetValue<long>(out var l)) return l;
        // A finite double is rounded half away from zero, so 2.5 gives 3; a numeric string is the
        // last try.
        if (v.TryGetValue<double>(out var d) && double.IsFinite(d)) return (long)Math.Round(d, MidpointRounding.AwayFromZero);
        return v.TryGetValue<string>(out var s) && long.TryParse(s, out l) ? l : null;
    }

    public static JsonObject? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try { return JsonNode.Parse(text) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }
}
