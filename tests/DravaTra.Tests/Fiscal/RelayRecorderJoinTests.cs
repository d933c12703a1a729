using System.Text.Json.Nodes;
using DravaTra.App.Session;
using Garvora.Core.Net;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;

namespace DravaTra.Tests.Fiscal;

/// <summary>The cloud relay of hardware commands as the fiscal callers and the session's sale recorder read it.</summary>
public sealed class RelayRecorderJoinTests
{
    [Fact]
    public async Task Relay_failures_reach_callers_as_hardware_errors_and_an_error_reply_keeps_the_sale_for_retry()
    {
        var relay = new WsHardwareRelay((_, _) => Task.FromResult(true), () => "h1");
        var refused = relay.SendAsync("loc1", "fiscal.cash", new JsonObject(), TimeSpan.FromSeconds(5));
        relay.OnFrame("""{"type":"hardware.result","id":"h1","error":"cash_out_approval_required"}""");
        Assert.Equal("cash_out_approval_required", (await Assert.ThrowsAsync<HardwareCommandException>(() => refused)).Message);
        await Assert.ThrowsAsync<HardwareCommandException>(() => relay.SendAsync("loc1", "fiscal.status", new JsonObject(), TimeSpan.FromMilliseconds(10)));

        var recorder = new FiscalSaleRecorder();
        var channel = new PosFiscalChannel((_, _, _) => Task.FromResult<LanSaleOutcome?>(null), (_, _) => Task.FromResult<JsonNode?>(null), recorder.Wrap(relay));
        var sale = channel.SaleAsync("loc1", new JsonObject { ["opId"] = "o_9" }, CancellationToken.None);
        relay.OnFrame("""{"type":"hardware.result","id":"h1","data":{"error":"shift_closed"}}""");
        Assert.Equal(new FiscalOutcome(false, false, "shift_closed"), await sale);
        Assert.Equal("o_9", recorder.Find("o_9")?.OpId);
    }
}
