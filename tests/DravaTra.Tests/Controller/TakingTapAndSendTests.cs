using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Scale;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Orders;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Controller;

public sealed class TakingTapAndSendTests
{
    private static readonly CdnMenuItem Tea = new() { Id = "tea", Name = "Tea", Price = 3, Status = "active" };

    private static readonly CdnMenuItem Pizza = new()
    {
        Id = "pizza", Name = "Pizza", Price = 9, Status = "active",
        VariantGroups = [new CdnVariantGroup { Id = "size", Name = "Size", Variants = [
            new CdnVariant { Id = "m", Name = "M", IsDefault = true }, new CdnVariant { Id = "xl", Name = "XL", Price = 4 }] }],
    };

    private static readonly CdnMenuItem Combo = new()
    {
        Id = "combo", Name = "Lunch", Price = 12, Status = "active",
        ComboSlots = JsonNode.Parse("""[{"id":"main","required":true,"choices":[{"itemId":"tea","delta":0}]}]""")!.AsArray(),
    };

    private static readonly CdnMenuItem Cheese = new() { Id = "cheese", Name = "Cheese", Price = 20, Status = "active", SoldByWeight = true };

    private static PosOrderController Controller(string apiBase)
    {
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(apiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with { Categories = [new CdnCategory { Id = "all", Name = "All", Items = [Tea, Pizza, Combo, Cheese] }] };
        return ctl;
    }

    [Fact]
    public void A_tap_adds_a_plain_item_asks_a_combo_its_slots_weighs_a_weighed_item_and_opens_the_sheet_for_choices()
    {
        var ctl = Controller("http://127.0.0.1:9");
        CdnMenuItem? combo = null;
        PosWeighRequest? weigh = null;
        ctl.ComboAddRequested += i => combo = i;
        ctl.WeighRequested += r => weigh = r;
        using var scale = ctl.AttachWeighScreen();

        ctl.OpenItemOptions(Tea);
        Assert.Equal("tea", Assert.Single(ctl.Taking.Value.Lines).ItemId);
        ctl.OpenItemOptions(Combo);
        Assert.Same(Combo, combo);
        ctl.OpenItemOptions(Cheese);
        Assert.Equal("Cheese", weigh?.Name);
        Assert.Null(ctl.Taking.Value.Editing);
        ctl.OpenItemOptions(Pizza);
        Assert.Same(Pizza, ctl.Taking.Value.Editing);
        Assert.Single(ctl.Taking.Value.Lines);
    }

    [Fact]
    public async Task Send_of_a_new_ticket_goes_to_the_kitchen_and_the_next_send_is_its_round()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = Controller(cloud.ApiBase);
        var host = new TakingHost(ctl, () => false, () => [], _ => "", (_, _) => { });
        ctl.OpenItemOptions(Tea);

        var first = await host.SaveBillAsync(CancellationToken.None);
        Assert.Equal(BillSaveKind.SentToKitchen, first.Kind);
        var order = cloud.Orders[first.Bill!.OrderId];
        Assert.Equal("open", order["status"]!.GetValue<string>());
        Assert.False(ctl.Taking.Value.DraftMode);

        ctl.OpenItemOptions(Tea);
        var next = await host.SaveBillAsync(CancellationToken.None);
        Assert.Equal((BillSaveKind.SentToKitchen, first.Bill.OrderId), (next.Kind, next.Bill!.OrderId));
        Assert.Contains(cloud.Calls, c => c.Call == "POST /orders/round");
        Assert.DoesNotContain(cloud.Calls, c => c.Call == "POST /orders/draft");
        Assert.Equal(2, order["items"]!.AsArray().Count);
    }
}
