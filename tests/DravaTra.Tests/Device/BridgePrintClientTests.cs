/*
 * Runs BridgePrintClient against a BridgeStandIn on a loopback port: discovery, listing the
 * bridge's locations, posting a print job and kicking the drawer. It also shows that a port with
 * no bridge listening answers NotDelivered, and which route is picked when the local bridge serves
 * another location.
 */
using System.Text.Json.Nodes;
using DravaTra.Stubs.Bridge;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Device;

public sealed class BridgePrintClientTests
{
    [Fact]
    public async Task A_receipt_reaches_the_local_bridges_printer_queue()
    {
        using var bridge = new BridgeStandIn("loc-1");
        // CandidatePorts is static, so discovery probes only this bridge's port.
        BridgePrintClient.CandidatePorts = [bridge.Port];

        // The numeric arguments are timeouts in milliseconds.
        var port = await BridgePrintClient.FindLocalBridgeAsync(2000, CancellationToken.None);
        Assert.Equal(bridge.Port, port);
        Assert.Contains("loc-1", await BridgePrintClient.LocalBridgeLocationsAsync(bridge.Port, 1500, CancellationToken.None));

        var job = new JsonObject { ["kind"] = "receipt", ["lines"] = new JsonArray("Coffee 2.50", "Total 2.50") };
        var reply = await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(bridge.Port), job, CancellationToken.None);

        Assert.Equal(200, Assert.IsType<BridgeHttpReply.Answered>(reply).Status);
        Assert.True(bridge.PrinterQueue.TryDequeue(out var printed));
        Assert.Equal("receipt", printed["kind"]!.GetValue<string>());
        var drawer = await new BridgePrintClient().OpenDrawerAsync(BridgeLink.Loopback(bridge.Port), "loc-1", CancellationToken.None);
        Assert.IsType<BridgeHttpReply.Answered>(drawer);
        Assert.Equal(["loc-1"], bridge.DrawerKicks);
    }

    [Fact]
    public async Task A_bridge_that_is_not_running_is_not_delivered_so_the_caller_may_send_elsewhere()
    {
        int port;
        // The port of a bridge already disposed, so nothing listens on it.
        using (var gone = new BridgeStandIn()) port = gone.Port;
        var reply = await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(port), new JsonObject(), CancellationToken.None);
        Assert.IsType<BridgeHttpReply.NotDelivered>(reply);
        // A local bridge that does not match the location, with a LAN bridge available, routes
        // over the LAN.
        Assert.Equal(BridgeRoute.Lan, BridgeRoutePolicy.Pick(hasLocal: true, localMatches: false, hasLan: true));
    }
}
