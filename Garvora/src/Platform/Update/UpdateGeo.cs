using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace Garvora.Platform.Update;

/// <summary>
/// The country this computer is in, for picking where updates come from. When
/// <see cref="TraceUrl"/> is set, its answer wins: a JSON <c>{"country": "RU"}</c> or a trace text
/// with a <c>loc=RU</c> line. Without it, or when it fails, the region set in the operating
/// system is used. Null when neither gives a two-letter country.
/// </summary>
public static class UpdateGeo
{
    /// <summary>The address that answers with the caller's country; null to use the system's region only.</summary>
    public static string? TraceUrl { get; set; }

    public static async Task<string?> CountryAsync(HttpClient http, CancellationToken ct, ICoreLog? log = null)
    {
        if (TraceUrl is { Length: > 0 } url)
        {
            try
            {
                var text = await http.GetStringAsync(url, ct).ConfigureAwait(false);
                if (FromAnswer(text) is { } country) return country;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested)
            {
                log?.Warn("update", "страна по сети не определена", e);
            }
        }
        try
        {
            var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return region.Length == 2 && region != "IV" ? region.ToUpperInvariant() : null;
        }
        catch (ArgumentException) { return null; }
    }

    /// <summary>The two-letter country in a geo answer; null when there is none.</summary>
    public static string? FromAnswer(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        string? found = null;
        if (text.TrimStart().StartsWith('{'))
        {
            try { found = (JsonNode.Parse(text) as JsonObject)?["country"]?.GetValue<string>(); }
            catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException) { }
        }
        else
        {
            found = text.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("loc=", StringComparison.Ordinal))?[4..];
        }
        return found is { Length: 2 } c && c.All(char.IsAsciiLetter) && c.ToUpperInvariant() != "XX" ? c.ToUpperInvariant() : null;
    }
}
