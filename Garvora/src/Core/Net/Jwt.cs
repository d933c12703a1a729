using System.Text;
using System.Text.Json;

namespace Garvora.Core.Net;

/// <summary>Reads claims from a JWT's payload (no signature check: the token came from our own sign-in).</summary>
public static class Jwt
{
    /// <summary>The claim as a string (numbers and booleans as their JSON text); null when the token or claim is missing or malformed.</summary>
    public static string? Claim(string? token, string name)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty(name, out var v)) return null;
            return v.ValueKind switch
            {
                JsonValueKind.String => v.GetString(),
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => v.GetRawText(),
            };
        }
        catch (Exception ex) when (ex is FormatException or JsonException) { return null; }
    }
}
