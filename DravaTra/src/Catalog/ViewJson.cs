/*
 * Reads values from view-settings JSON nodes without throwing. Each helper returns null, or an
 * empty list, when the node is missing or holds another type, and Int and Enum are built on Str
 * and Num.
 */
using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>Tolerant reads of the view-settings JSON: a wrong type reads as absent.</summary>
internal static class ViewJson
{
    public static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

    public static bool? Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue(out bool b) ? b : null;

    public static double? Num(JsonNode? n)
    {
        if (n is not JsonValue v) return null;
        // The typed reads are tried in order (double, then int, long, decimal), and the first that
        // succeeds wins.
        if (v.TryGetValue(out double d)) return d;
        if (v.TryGetValue(out int i)) return i;
        if (v.TryGetValue(out long l)) return l;
        if (v.TryGetValue(out decimal m)) return (double)m;
        // A string such as "1.5" is parsed with the invariant culture, so "1,5" reads as null. A
        // number the typed reads refused is parsed from its JSON text.
        return v.TryGetValue(out string? s) && double.TryParse(s, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var p) ? p : v.GetValueKind() == System.Text.Json.JsonValueKind.Number
            && double.TryParse(v.ToJsonString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var q) ? q : null;
    }

    /// <summary>
    /// Math.Round rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static int? Int(JsonNode? n) => Num(n) is { } d && !double.IsNaN(d) ? (int)Math.Round(d) : null;

    public static IReadOnlyList<string> Strings(JsonNode? n) =>
        n is JsonArray a ? [.. a.Select(Str).OfType<string>()] : [];

    /// <summary>An enum from its wire word (case-insensitive name); null for anything else.</summary>
    public static T? Enum<T>(JsonNode? n) where T : struct, System.Enum =>
        Str(n) is { Length: > 0 } s && System.Enum.TryParse<T>(s.Replace("-", ""), true, out var v) && System.Enum.IsDefined(v) ? v : null;
}
