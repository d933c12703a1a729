namespace DravaTra.Card;

/// <summary>Why pairing with a LAN bridge did not complete.</summary>
public enum LanPairError
{
    /// <summary>The bridge could not be reached.</summary>
    Network,
    /// <summary>The bridge answered something that is not a pairing.</summary>
    BadReply,
    /// <summary>The bridge is too old to pair (no pairing route).</summary>
    IncompatibleVersion,
    /// <summary>The bridge offers no TLS on that port.</summary>
    NoSecureLink,
    InvalidPin,
    RateLimited,
    /// <summary>The cashier said the fingerprint differs from the bridge's screen.</summary>
    FingerprintRejected,
    /// <summary>The certificate changed during the pairing handshake.</summary>
    FingerprintChanged,
    /// <summary>The bridge echoed another fingerprint; the pairing was withdrawn on the bridge.</summary>
    EchoAbandoned,
    /// <summary>The bridge echoed another fingerprint and withdrawing it failed: the token may still be valid on the device.</summary>
    EchoDepartedFromDevice,
}
