using Garvora.Device.Bridge;

namespace DravaTra.Card;

/// <summary>
/// Where pairing with a LAN bridge stands: a call in flight, the fingerprint waiting for the cashier's
/// comparison, the last error, and a certificate change met by the current pairing.
/// </summary>
public sealed record LanPairState(bool Busy, LanPairConfirm? Confirm, LanPairError? Error, LanCertChange? CertChanged)
{
    public static LanPairState Idle { get; } = new(false, null, null, null);
}

/// <summary>The certificate a bridge presented, for the cashier to compare with the one on the bridge's screen.</summary>
public sealed record LanPairConfirm(string Host, int Port, string Pin, string Fingerprint)
{
    public string ShortFingerprint => LanTls.ShortFingerprint(Fingerprint);
}
