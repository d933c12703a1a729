using Garvora.Print.Bridge;

namespace DravaTra.Card;

/// <summary>
/// The terminal behind the paired LAN bridge, over HTTPS pinned to the pairing's fingerprint. Without a pairing
/// nothing is sent (<c>bridge not paired</c>); a pairing that cannot carry card payments (no TLS or no
/// <c>terminal</c> scope) asks for a new one.
/// </summary>
public sealed class LanTerminalClient(Func<LanTerminalPair?> pair) : BridgeTerminalClient
{
    public const string NotPaired = "bridge not paired";
    public const string NeedsNewPair = "card payments need a new pairing with the bridge (TLS, bridge 0.27+)";

    protected override Task<(BridgeLink? Link, string? Why)> LinkAsync(CancellationToken ct) =>
        Task.FromResult<(BridgeLink?, string?)>(pair() switch
        {
            null => (null, NotPaired),
            { CanChargeCard: false } => (null, NeedsNewPair),
            var p => (new BridgeLink(p.Host, p.Port, p.Token, p.Fingerprint), null),
        });
}
