using System.Text.Json;

namespace Garvora.Sync.Autonomy;

/// <summary>The signed command envelope of wire version 2: <c>{"v":2, …, "sig":…}</c>.</summary>
public static class V2Wire
{
    /// <summary>True when the envelope JSON is a version-2 envelope carrying a signature.</summary>
    public static bool LooksLike(string? envelopeJson)
    {
        if (string.IsNullOrWhiteSpace(envelopeJson)) return false;
        try
        {
            using var doc = JsonDocument.Parse(envelopeJson);
            var r = doc.RootElement;
            return r.ValueKind == JsonValueKind.Object
                && r.TryGetProperty("v", out var v) && v.ValueKind == JsonValueKind.Number && v.GetInt32() == 2
                && r.TryGetProperty("sig", out var sig) && sig.ValueKind == JsonValueKind.String;
        }
        catch (JsonException) { return false; }
    }
}
