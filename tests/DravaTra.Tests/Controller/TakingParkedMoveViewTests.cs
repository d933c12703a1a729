using DravaTra.Controller;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Models;
using Garvora.Core.Signal;

namespace DravaTra.Tests.Controller;

public sealed class TakingParkedMoveViewTests
{
    [Fact]
    public async Task Send_on_a_parked_bill_makes_it_a_live_order_and_its_lines_go_to_the_kitchen()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = TakingTapAndSendTests.Controller(cloud.ApiBase);
        var signals = new List<SignalCommand>();
        ctl.KitchenSignal += (c, _) => signals.Add(c);
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);
        var parked = await ctl.ParkTicketAsync(CancellationToken.None);
        ctl.StartAddItems(new OrderSummary { OrderId = parked.OrderId!, LocationId = "loc1", Status = "draft" });
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SavedLines.Count == 1);
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);

        Assert.Equal(parked.OrderId, (await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);       // the ticket's Send on a parked bill
        var order = cloud.Orders[parked.OrderId!];
        Assert.Equal(("open", 2), (order["status"]!.GetValue<string>(), order["items"]!.AsArray().Count));
        Assert.Equal((false, 2, 0), (ctl.Taking.Value.DraftMode, ctl.Taking.Value.SentLines.Count, ctl.Taking.Value.UnsentCount));
        var kitchen = Assert.Single(signals);
        Assert.Equal("create", Assert.IsType<SignalTarget.Order>(kitchen.Target).Action);
        Assert.Equal(2, kitchen.Payload["items"]!.AsArray().Count);
    }
}
