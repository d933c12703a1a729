using System.Security.Cryptography;

namespace DravaTra.Controller;

/// <summary>UUID version 7 (RFC 9562): a millisecond time stamp followed by random bits, so ids sort by creation time.</summary>
public static class Uuid7
{
    /// <summary>A new version-7 id for <paramref name="unixMs"/>, in the canonical lower-case text form.</summary>
    public static string Generate(long unixMs)
    {
        Span<byte> b = stackalloc byte[16];
        RandomNumberGenerator.Fill(b[6..]);
        var ms = (ulong)Math.Max(0, unixMs);
        for (var i = 0; i < 6; i++) b[i] = (byte)(ms >> (40 - 8 * i));
        b[6] = (byte)(0x70 | (b[6] & 0x0F));
        b[8] = (byte)(0x80 | (b[8] & 0x3F));
        var hex = Convert.ToHexStringLower(b);
        return $"{hex[..8]}-{hex[8..12]}-{hex[12..16]}-{hex[16..20]}-{hex[20..]}";
    }
}
