using System.Security.Authentication;

namespace Garvora.Device.Bridge;

/// <summary>A pinned bridge presented another certificate: what was pinned and what came.</summary>
public sealed record LanCertChange(string Pinned, string Presented);

/// <summary>Thrown from the TLS check when the bridge's certificate no longer matches the pin.</summary>
public sealed class LanCertChangedException(LanCertChange change)
    : AuthenticationException("bridge certificate changed: " + LanTls.ShortFingerprint(change.Presented))
{
    public LanCertChange Change { get; } = change;
}

/// <summary>Certificate fingerprints of paired bridges: comparison form, display form, failures.</summary>
public static class LanTls
{
    /// <summary>Hex digits only, upper case ("ab:cd" and "ABCD" are the same fingerprint).</summary>
    public static string Normalize(string fingerprint) =>
        new string(fingerprint.Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();

    /// <summary>The first 8 bytes as AB:CD:… for the cashier to compare with the bridge's screen.</summary>
    public static string ShortFingerprint(string fingerprint)
    {
        var hex = Normalize(fingerprint);
        var pairs = Enumerable.Range(0, Math.Min(8, hex.Length / 2)).Select(i => hex.Substring(i * 2, 2));
        return string.Join(":", pairs) + (hex.Length > 16 ? "…" : "");
    }

    /// <summary>The certificate change behind a failed request, or null when it failed otherwise.</summary>
    public static LanCertChange? CertChangeIn(Exception? error)
    {
        for (var e = error; e is not null; e = e.InnerException)
            if (e is LanCertChangedException changed) return changed.Change;
        return null;
    }
}
