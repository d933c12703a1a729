using Garvora.Print.Bridge;

namespace DravaTra.Card;

/// <summary>The terminal behind the bridge on this computer (127.0.0.1): the port is found once and looked for again after a request that never arrived.</summary>
public sealed class LoopbackTerminalClient : BridgeTerminalClient
{
    private int? _port;

    protected override async Task<(BridgeLink? Link, string? Why)> LinkAsync(CancellationToken ct)
    {
        _port ??= await BridgePrintClient.FindLocalBridgeAsync(600, ct).ConfigureAwait(false);
        return _port is { } p ? (BridgeLink.Loopback(p), null) : (null, "no local bridge");
    }

    protected override void Lost(BridgeLink link) => _port = null;
}
