using DravaTra.Card;
using DravaTra.Hotel;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Venue;

/// <summary>The card terminal client pointed at the bridge stand-in's port, and the hold port the app builds over it.</summary>
internal sealed class StandInTerminal(int port) : BridgeTerminalClient, IHoldBridge
{
    protected override Task<(BridgeLink? Link, string? Why)> LinkAsync(CancellationToken ct) =>
        Task.FromResult<(BridgeLink?, string?)>((BridgeLink.Loopback(port), null));
}
