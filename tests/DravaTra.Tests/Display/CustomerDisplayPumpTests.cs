/*
 * Checks that CustomerDisplayPusher chooses its route per frame by calling the link getter on
 * every update. While the getter returns null, a frame goes out through the Cloud callback. Once
 * the captured variable holds a loopback link, the next frame goes to the bridge display instead.
 * Reassigning that variable between updates plays the part of the probe finding the bridge.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using DravaTra.Display;
using DravaTra.Stubs.Bridge;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Display;

public sealed class CustomerDisplayPumpTests
{
    /// <summary>
    /// Polls every 50 ms, up to 100 times (about 5 s), and returns silently on timeout. The
    /// assertions that follow decide whether the test passes.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(50);
    }

    [Fact]
    public async Task Before_the_start_probe_knows_the_bridge_a_frame_goes_by_the_cloud_and_the_next_reaches_the_bridge_display()
    {
        using var bridge = new BridgeStandIn("loc-1");
        BridgeLink? link = null;                         // no local port and no LAN pair yet
        var cloud = new ConcurrentQueue<JsonObject>();
        var pusher = new CustomerDisplayPusher(() => link, new CustomerDisplayClient())
        {
            Cloud = (frame, _) => { cloud.Enqueue(frame); return Task.FromResult(true); },
        };

        pusher.Update(["Coffee 2.50", "Total 2.50"]);
        await Until(() => !cloud.IsEmpty);
        Assert.Single(cloud);

        link = BridgeLink.Loopback(bridge.Port);         // the probe found the bridge
        pusher.Update(["Coffee 2.50", "Tea 2.00", "Total 4.50"]);
        await Until(() => !bridge.DisplayFrames.IsEmpty);
        Assert.True(bridge.DisplayFrames.TryDequeue(out var shown));
        Assert.Equal("Total 4.50", shown["lines"]![2]!.GetValue<string>());
        // The cloud queue still holds only the first frame, so the second update reached the
        // bridge alone.
        Assert.Single(cloud);
    }
}
