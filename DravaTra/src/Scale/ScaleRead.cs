using System.Globalization;
using System.Text.Json.Nodes;

namespace DravaTra.Scale;

/// <summary>One poll of the bridge's <c>GET /scale/weight</c>.</summary>
public abstract record ScaleRead
{
    private ScaleRead() { }

    /// <summary>A weight in grams (net of tare; a negative net reads as an empty plate) and the scale's own stability flag.</summary>
    public sealed record Weight(int Grams, bool Stable) : ScaleRead;

    /// <summary>The bridge answered that it has no scale.</summary>
    public sealed record NoScale(string Reason) : ScaleRead;

    /// <summary>The bridge answered, but not with a weight.</summary>
    public sealed record Failed(string Reason) : ScaleRead;

    /// <summary>No bridge answered.</summary>
    public sealed record NoBridge(string Reason) : ScaleRead;

    /// <summary>
    /// Reads <c>{"grams": 1250, "stable": true}</c> or <c>{"weight": 1.25, "unit": "kg"|"g"|"lb", "stable": …}</c>;
    /// a 404 or <c>{"error": "no_scale"}</c> means no scale, overload (<c>{"error": "overload"}</c>) and other answers fail.
    /// </summary>
    public static ScaleRead FromHttp(int status, string? body)
    {
        JsonObject? o;
        try { o = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject; }
        catch (System.Text.Json.JsonException) { o = null; }
        var error = o?["error"] is JsonValue e && e.TryGetValue<string>(out var es) ? es : null;
        if (status == 404 || error is "no_scale" or "no_device") return new NoScale(error ?? "HTTP 404");
        if (status is < 200 or > 299 || error is not null) return new Failed(error ?? $"HTTP {status}");
        var grams = Number(o?["grams"]) ?? Number(o?["weight"]) switch
        {
            { } w => Unit(o?["unit"]) switch { "g" => w, "lb" => w * 453.59237, "oz" => w * 28.349523125, _ => w * 1000 },
            null => (double?)null,
        };
        if (grams is not { } g || !double.IsFinite(g)) return new Failed("no weight");
        var stable = o?["stable"] is JsonValue s && s.TryGetValue<bool>(out var st) ? st : true;
        return new Weight(Math.Max(0, (int)Math.Round(g, MidpointRounding.AwayFromZero)), stable);
    }

    private static double? Number(JsonNode? n) =>
        n is not JsonValue v ? null
        : v.TryGetValue<double>(out var d) ? d
        : v.TryGetValue<string>(out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : null;

    private static string? Unit(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s.Trim().ToLowerInvariant() : null;
}
