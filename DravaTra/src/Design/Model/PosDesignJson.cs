using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace DravaTra.Design.Model;

/// <summary>
/// Tolerant reads and writes of the design documents (workspaces, looks, buttons): a value of the wrong type reads as
/// absent, labels are normalised the way every device stores them, and times are ISO strings in UTC.
/// </summary>
public static class PosDesignJson
{
    /// <summary>The longest label a look or a custom button keeps, in code points.</summary>
    public const int LabelMax = 16;

    public static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

    /// <summary>A whole number; a fractional or non-numeric value reads as absent.</summary>
    public static int? Int(JsonNode? n)
    {
        if (n is not JsonValue v) return null;
        if (v.TryGetValue(out int i)) return i;
        if (v.TryGetValue(out long l) && l is >= int.MinValue and <= int.MaxValue) return (int)l;
        return v.TryGetValue(out double d) && d == Math.Floor(d) && d is >= int.MinValue and <= int.MaxValue ? (int)d : null;
    }

    /// <summary>True only for a JSON <c>true</c>.</summary>
    public static bool IsTrue(JsonNode? n) => n is JsonValue v && v.TryGetValue(out bool b) && b;

    /// <summary>The strings of an array, other entries skipped; empty for anything but an array.</summary>
    public static IReadOnlyList<string> Strings(JsonNode? n) => n is JsonArray a ? [.. a.Select(Str).OfType<string>()] : [];

    public static JsonArray Array(IEnumerable<string> items) => new([.. items.Select(s => (JsonNode?)JsonValue.Create(s))]);

    /// <summary>Whether two documents hold the same JSON (key order of objects aside).</summary>
    public static bool Same(JsonNode? a, JsonNode? b) => JsonNode.DeepEquals(a, b);

    /// <summary>
    /// A label as stored: a string, trimmed, inner runs of whitespace and control characters made one space; null
    /// when it is empty or longer than <see cref="LabelMax"/> code points.
    /// </summary>
    public static string? Label(JsonNode? n)
    {
        if (Str(n) is not { } s) return null;
        var b = new StringBuilder(s.Length);
        foreach (var ch in s.Trim())
        {
            if (char.IsWhiteSpace(ch) || char.IsControl(ch))
            {
                if (b.Length > 0 && b[^1] != ' ') b.Append(' ');
            }
            else b.Append(ch);
        }
        var label = b.ToString().TrimEnd();
        return label.Length == 0 || CodePoints(label) > LabelMax ? null : label;
    }

    /// <summary>The number of code points: a surrogate pair counts once.</summary>
    public static int CodePoints(string s)
    {
        var n = 0;
        for (var i = 0; i < s.Length; i++, n++)
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1])) i++;
        return n;
    }

    /// <summary>The first <paramref name="max"/> code points of <paramref name="s"/>, never splitting a surrogate pair.</summary>
    public static string TakeCodePoints(string s, int max)
    {
        if (max <= 0 || string.IsNullOrEmpty(s)) return "";
        var i = 0;
        for (var n = 0; i < s.Length && n < max; i++, n++)
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1])) i++;
        return s[..i];
    }

    /// <summary>Unix milliseconds as the ISO text the documents carry (<c>2024-05-01T10:00:00.000Z</c>).</summary>
    public static string IsoTime(long unixMs) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixMs).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    /// <summary>An ISO time as Unix milliseconds; null when absent or unreadable.</summary>
    public static long? ParseTime(string? iso) =>
        iso is { Length: > 0 } && DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var t) ? t.ToUnixTimeMilliseconds() : null;
}
