namespace Garvora.Sync.Autonomy;

/// <summary>The public half of a P-256 key as a JSON Web Key: <c>kty</c> EC, <c>crv</c> P-256, and the point's base64url coordinates.</summary>
public sealed record EcJwk(string X, string Y)
{
    public const string Kty = "EC";
    public const string Crv = "P-256";

    /// <summary>The JWK members as a map, ready for canonical JSON.</summary>
    public Dictionary<string, object?> ToMap() => new(StringComparer.Ordinal)
    {
        ["crv"] = Crv,
        ["kty"] = Kty,
        ["x"] = X,
        ["y"] = Y,
    };
}
