/*
 * Drives WsHardwareRelay by hand: its send callback always succeeds, and replies are injected
 * through OnFrame under the id the factory hands out. The first test checks that an error reply
 * and a timeout both surface as HardwareCommandException. It then checks that PosFiscalChannel,
 * whose LAN sale returns null, falls through to the relay wrapped by FiscalSaleRecorder, and that
 * a refused sale stays findable by its opId. The second test checks that PrecheckPrinter sends a
 * fiscal paper to the bridge sale callback and never to the relay.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Print;
using Garvora.Core.Net;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;

namespace DravaTra.Tests.Fiscal;

/// <summary>The cloud relay of hardware commands as the fiscal callers and the session's sale recorder read it.</summary>
public sealed class RelayRecorderJoinTests
{
    [Fact]
    public async Task Relay_failures_reach_callers_as_hardware_errors_and_an_error_reply_keeps_the_sale_for_retry()
    {
        // The id factory always returns "h1", so each injected frame answers whichever request is
        // pending.
        var relay = new WsHardwareRelay((_, _) => Task.FromResult(true), () => "h1");
        var refused = relay.SendAsync("loc1", "fiscal.cash", new JsonObject(), TimeSpan.FromSeconds(5));
        relay.OnFrame("""{"type":"hardware.result","id":"h1","error":"cash_out_approval_required"}""");
        // A top-level "error" in the reply becomes the exception message.
        Assert.Equal("cash_out_approval_required", (await Assert.ThrowsAsync<HardwareCommandException>(() => refused)).Message);
        // No frame arrives within 10 ms, so the send fails with the same exception type.
        await Assert.ThrowsAsync<HardwareCommandException>(() => relay.SendAsync("loc1", "fiscal.status", new JsonObject(), TimeSpan.FromMilliseconds(10)));

        var recorder = new FiscalSaleRecorder();
        // The LAN sale returns null, so the channel goes on to the relay. The relay's sends pass
        // through the recorder, which is what lets Find see the sale later.
        var channel = new PosFiscalChannel((_, _, _) => Task.FromResult<LanSaleOutcome?>(null), (_, _) => Task.FromResult<JsonNode?>(null), recorder.Wrap(relay));
        var sale = channel.SaleAsync("loc1", new JsonObject { ["opId"] = "o_9" }, CancellationToken.None);
        // An error nested under "data" gives a non-ok outcome carrying that text. The sale stays
        // recorded under "o_9".
        relay.OnFrame("""{"type":"hardware.result","id":"h1","data":{"error":"shift_closed"}}""");
        Assert.Equal(new FiscalOutcome(false, false, "shift_closed"), await sale);
        Assert.Equal("o_9", recorder.Find("o_9")?.OpId);

        sale = channel.SaleAsync("loc1", new JsonObject { ["opId"] = "o_10" }, CancellationToken.None);
        // "ok": false with no error text reads as "refused".
        relay.OnFrame("""{"type":"hardware.result","id":"h1","data":{"ok":false}}""");
        Assert.Equal(new FiscalOutcome(false, false, "refused"), await sale);
        Assert.Equal("o_10", recorder.Find("o_10")?.OpId);
    }

    [Fact]
    public async Task A_paper_for_the_fiscal_register_goes_to_its_bridge_before_the_relay()
    {
        var frames = 0;
        // No id factory is given here. The counter tracks every frame the relay sends.
        var relay = new WsHardwareRelay((_, _) => { frames++; return Task.FromResult(true); }, null);
        var bridge = new List<JsonObject>();
        var printer = new PrecheckPrinter((_, _) => Task.FromResult<LanPrintOutcome?>(null), relay, () => true,
            (_, body, _) => { bridge.Add(body); return Task.FromResult<LanSaleOutcome?>(new LanSaleOutcome.Success(null)); });
        var text = new PrecheckText("Bill", "Order", "Table", "Date", "Subtotal", "Discount", "Service", "Delivery",
            "Tip", "Total", "Not fiscal", "No printer", "Register prints no text", "No bridge", "Offline", "Packaging");
        var outcome = await printer.PrintFiscalAsync("loc1", new PrintDocument([new PrintLine { Type = "text", Text = "Bill" }]), "pc_1", "precheck",
            true, new FiscalPrintTarget("kkt", null, "KKT"), text, FiscalPrintTexts.Of("en"), CancellationToken.None);
        Assert.IsType<PrecheckOutcome.Fiscal>(outcome);
        // The bridge got exactly one body, carrying the paper id as opId, and the relay sent no
        // frames.
        Assert.Equal(("pc_1", 0), (Assert.Single(bridge)["opId"]!.GetValue<string>(), frames));
    }
}
