using System.Buffers.Text;
using System.Security.Cryptography;

namespace Garvora.Sync.Autonomy;

/// <summary>P-256 key conversions between JWKs and .NET key parameters.</summary>
public static class EcKeys
{
    /// <summary>The public key of <paramref name="jwk"/>; throws <see cref="CryptographicException"/> when a coordinate is not 32 bytes of base64url.</summary>
    public static ECParameters PublicKey(EcJwk jwk)
    {
        var x = Coordinate(jwk.X);
        var y = Coordinate(jwk.Y);
        var p = new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = x, Y = y } };
        p.Validate();
        return p;
    }

    private static byte[] Coordinate(string b64u)
    {
        byte[] bytes;
        try { bytes = Base64Url.DecodeFromChars(b64u); }
        catch (FormatException e) { throw new CryptographicException("JWK coordinate is not base64url", e); }
        return bytes.Length == 32 ? bytes : throw new CryptographicException($"JWK coordinate has {bytes.Length} bytes, not 32");
    }
}
