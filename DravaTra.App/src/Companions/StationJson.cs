using System.Text.Json.Nodes;

namespace DravaTra.App.Companions;

/// <summary>Fields of the station's compact JSON: a string (an empty string is no fact) and a whole number.</summary>
internal static class StationJson
{
    /// <summary>The field as a non-empty string; null when missing, empty or not a string.</summary>
    public static string? Str(this JsonObject o, string name) =>
        o[name] is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    /// <summary>The field as a whole number; null when missing or not one.</summary>
    public static long? Long(this JsonObject o, string name) =>
        o[name] is JsonValue v && v.TryGetValue<long>(out var n) ? n : null;
}
