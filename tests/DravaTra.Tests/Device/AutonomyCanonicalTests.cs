/*
 * Checks RFC 8785 JSON canonicalization in Jcs, the StrictJson parser it is fed from, and ECDSA
 * P-256 signatures over canonical bytes. The key is carried as a JWK and read back with EcKeys.
 * Canonical bytes must not depend on member order or number spelling, so a claim re-parsed from
 * text still verifies.
 */
using System.Security.Cryptography;
using System.Text;
using Garvora.Sync.Autonomy;

namespace DravaTra.Tests.Device;

public sealed class AutonomyCanonicalTests
{
    [Fact]
    public void Canonical_json_follows_rfc8785_for_members_numbers_and_escapes()
    {
        // The RFC 8785 §3.2.2 sample.
        const string input = """{"numbers":[333333333.33333329,1E30,4.50,2e-3,0.000000000000000000000000001],"string":"\u20ac$\u000F\u000aA'\u0042\u0022\u005c\\\"\/","literals":[null,true,false]}""";
        var parsed = StrictJson.Parse(input);
        // Members are sorted, numbers are written in their shortest round-trip form (4.50 becomes
        // 4.5, 1E30 becomes 1e+30), and escapes are normalized.
        Assert.Equal("""{"literals":[null,true,false],"numbers":[333333333.3333333,1e+30,4.5,0.002,1e-27],"string":"€$\u000f\nA'B\"\\\\\"/"}""",
            Jcs.CanonicalString(parsed));
        // Keys sort by UTF-16 code units, so "" comes before "a" and "a" before "é", and this also
        // holds inside the nested object. 0.000001 stays in decimal form.
        Assert.Equal("""{"":1,"a":{"b":[],"é":2},"é":0.000001}""",
            Jcs.CanonicalString(new Dictionary<string, object?> { ["é"] = 0.000001, ["a"] = new Dictionary<string, object?> { ["b"] = Array.Empty<int>(), ["é"] = 2L }, [""] = 1 }));
    }

    [Fact]
    public void Strict_json_refuses_duplicate_members_and_trailing_data()
    {
        // A duplicate member, text after the value and a trailing comma each make the parse return
        // null.
        Assert.Null(StrictJson.Parse("""{"a":1,"a":2}"""));
        Assert.Null(StrictJson.Parse("""{"a":1} x"""));
        Assert.Null(StrictJson.Parse("""{"a":1,}"""));
        // Integers come back as long values.
        Assert.Equal(7L, Assert.IsType<Dictionary<string, object?>>(StrictJson.Parse("""{"a":7}"""))["a"]);
    }

    [Fact]
    public void A_signature_over_the_canonical_bytes_verifies_with_the_key_read_back_from_its_jwk()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var p = key.ExportParameters(false);
        // The JWK carries the public point's X and Y in base64url.
        var jwk = new EcJwk(B64u.Encode(p.Q.X), B64u.Encode(p.Q.Y));
        var claim = new Dictionary<string, object?> { ["v"] = 1L, ["purpose"] = "pair.claim", ["deviceKey"] = jwk.ToMap() };
        var sig = key.SignData(Jcs.Canonical(claim), HashAlgorithmName.SHA256);

        using var pub = ECDsa.Create(EcKeys.PublicKey(jwk));
        // The canonical bytes are turned back into text and re-parsed; canonicalizing again must
        // give the same bytes for the signature to hold.
        var reordered = StrictJson.Parse(Encoding.UTF8.GetString(Jcs.Canonical(claim)));
        Assert.True(pub.VerifyData(Jcs.Canonical(reordered), sig, HashAlgorithmName.SHA256));
        // A JWK whose X coordinate is far too short makes the key import throw.
        Assert.Throws<CryptographicException>(() => EcKeys.PublicKey(jwk with { X = "AAAA" }));
    }
}
