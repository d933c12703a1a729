namespace Garvora.Sync.Autonomy;

/// <summary>Base64url without padding (JWS, JWK).</summary>
public static class B64u
{
    public static string Encode(ReadOnlySpan<byte> data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
