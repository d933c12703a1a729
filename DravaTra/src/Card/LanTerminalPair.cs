using Garvora.Device.Bridge;

namespace DravaTra.Card;

/// <summary>
/// A bridge on the local network paired with this register: its address, the bearer token it issued, the
/// SHA-256 fingerprint of its certificate (null for an old pairing without TLS) and the granted scopes.
/// </summary>
public sealed record LanTerminalPair(string Host, int Port, string Token, string? Fingerprint, IReadOnlySet<string>? Scopes)
{
    /// <summary>Card payments need TLS and the <c>terminal</c> scope.</summary>
    public bool CanChargeCard => Fingerprint is not null && Scopes?.Contains("terminal") == true;

    public string BaseUrl => LanHttp.BaseUrl(Host, Port, Fingerprint);
}
