namespace DravaTra.Card;

/// <summary>How a pairing request to a LAN bridge (<c>POST /pair</c>) ended.</summary>
public abstract record LanPairOutcome<T>
{
    private LanPairOutcome() { }

    public sealed record Success(T Pair) : LanPairOutcome<T>;

    /// <summary>Network or protocol failure; <paramref name="Reason"/> is <c>HTTP nnn</c> for a refusing status.</summary>
    public sealed record Failed(string Reason) : LanPairOutcome<T>;

    public sealed record InvalidPin : LanPairOutcome<T>;

    public sealed record RateLimited : LanPairOutcome<T>;

    /// <summary>
    /// The bridge presented another certificate: during the handshake (<paramref name="Abandoned"/> null), or
    /// echoed another fingerprint in its reply, after which the pairing was withdrawn (true) or could not be (false).
    /// </summary>
    public sealed record FingerprintChanged(string Presented, bool? Abandoned = null) : LanPairOutcome<T>;
}
