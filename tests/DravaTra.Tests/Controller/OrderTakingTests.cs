/*
 * Drives PosOrderController through order taking, using a menu of a burger with size and sauce
 * options, a lunch combo and a stop-listed soup. The tests build lines and refuse invalid ones,
 * merge equal lines per guest, and bound discounts. They also send a ticket as one order with
 * later rounds added to it, and park a draft that can be reopened. Tests that send use the
 * in-process cloud API; the rest use a fixed local address and test only in-memory rules.
 */
using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Stubs.CloudApi;
using DravaTra.Taking;
using Garvora.Core.Orders;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;

namespace DravaTra.Tests.Controller;

public sealed class OrderTakingTests
{
    /// <summary>
    /// Size S is the default and free, and L adds 2. The sauce group allows up to two picks, with
    /// the first free and each extra at 0.5.
    /// </summary>
    private static readonly CdnMenuItem Burger = new()
    {
        Id = "burger", Name = "Burger", Price = 10, Status = "active",
        VariantGroups = [new CdnVariantGroup { Id = "size", Name = "Size", Variants = [
            new CdnVariant { Id = "s", Name = "S", IsDefault = true }, new CdnVariant { Id = "l", Name = "L", Price = 2 }] }],
        Modifiers = [new CdnModifierGroup { Id = "sauce", Name = "Sauce", Max = 2, Free = 1, Options = [
            new CdnModifierOption { Id = "ketchup", Name = "Ketchup", Price = 0.5 }, new CdnModifierOption { Id = "mayo", Name = "Mayo", Price = 0.5 }] }],
    };

    /// <summary>
    /// main is required, with wrap at +1.5, and drink is optional.
    /// </summary>
    private static readonly CdnMenuItem Combo = new()
    {
        Id = "combo", Name = "Lunch", Price = 12, Status = "active",
        ComboSlots = JsonNode.Parse("""
            [{"id":"main","required":true,"choices":[{"itemId":"burger","delta":0},{"itemId":"wrap","delta":1.5}]},
             {"id":"drink","required":false,"choices":[{"itemId":"cola","delta":0}]}]
            """)!.AsArray(),
    };

    /// <summary>
    /// Stoplist is set, so adding this item is refused.
    /// </summary>
    private static readonly CdnMenuItem Stopped = new() { Id = "soup", Name = "Soup", Price = 5, Stoplist = true };

    /// <summary>
    /// Starts a new order for loc1 and loads the three items as one category, so they appear on the
    /// ticket's menu.
    /// </summary>
    private static (PosOrderController Ctl, MoneyPost Money) Controller(string apiBase)
    {
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(apiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with
        {
            Categories = [new CdnCategory { Id = "mains", Name = "Mains", Items = [Burger, Combo, Stopped] }],
        };
        return (ctl, money);
    }

    /// <summary>
    /// Each line gets a size and a sauce list. The method returns the line id, or null when the
    /// controller refuses the line.
    /// </summary>
    private static string? Add(PosOrderController ctl, CdnMenuItem item, double qty = 1, string size = "s", params string[] sauces) =>
        ctl.AddLine(item, new Dictionary<string, string> { ["size"] = size }, [], qty, false, null, false, null,
            new Dictionary<string, IReadOnlyList<string>> { ["sauce"] = sauces });

    [Fact]
    public async Task A_ticket_with_options_a_combo_and_a_discount_is_sent_as_one_order()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, _) = Controller(cloud.ApiBase);

        Assert.NotNull(Add(ctl, Burger, 2, "l", "ketchup", "mayo"));        // 10 + 2 (L) + 0.5 (second sauce; the first is free)
        Assert.NotNull(ctl.AddComboLine(Combo, new Dictionary<string, string> { ["main"] = "wrap", ["drink"] = "cola" }));
        Assert.Null(await ctl.ApplyCheckDiscountAsync(new PosCheckDiscountRule(PosCheckDiscountRule.Percent, 10, "regular")));

        var ui = ctl.Taking.Value;
        // Traced: the burger line is (10 + 2 + 0.5) × 2 = 25 and the combo is 12 + 1.5 = 13.5.
        // Together that is 38.5, and 10 % off gives 34.65.
        Assert.Equal([25, 13.5], ui.Lines.Select(l => l.LineTotal));
        Assert.Equal(34.65, ui.Total);

        var sent = await ctl.SubmitTicketAsync(CancellationToken.None);
        Assert.NotNull(sent.OrderId);
        var order = cloud.Orders[sent.OrderId!];
        Assert.Equal(2, order["items"]!.AsArray().Count);
        ui = ctl.Taking.Value;
        // After the send, no line is unsent, every sent line is locked for the kitchen, and the
        // ticket now targets the new order.
        Assert.Equal(0, ui.UnsentCount);
        Assert.All(ui.SentLines, l => Assert.True(l.KitchenLocked));
        Assert.Equal(sent.OrderId, ui.TargetOrder!.OrderId);

        // the next round goes to the same order
        Add(ctl, Burger);
        Assert.Equal(sent.OrderId, (await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);
        // The order's item list grows from 2 to 3, so the new round is appended to the same order
        // rather than sent as a new one.
        Assert.Equal(3, order["items"]!.AsArray().Count);
    }

    [Fact]
    public void Option_rules_refuse_a_full_group_a_stopped_item_and_an_incomplete_combo()
    {
        var (ctl, _) = Controller("http://127.0.0.1:9");
        var tight = new CdnMenuItem
        {
            Id = "tea", Name = "Tea", Price = 3,
            Modifiers = [new CdnModifierGroup { Id = "sauce", Name = "Extras", Max = 1, Options = [
                new CdnModifierOption { Id = "ketchup", Name = "Lemon" }, new CdnModifierOption { Id = "mayo", Name = "Honey" }] }],
        };
        // The group allows only one option, so two picks are refused, and the error names the
        // group.
        Assert.Null(Add(ctl, tight, 1, "s", "ketchup", "mayo"));
        Assert.Contains("Extras", ctl.Taking.Value.Error);
        Assert.Null(Add(ctl, Stopped));
        Assert.Null(ctl.AddComboLine(Combo, new Dictionary<string, string> { ["drink"] = "cola" }));       // main is required
        Assert.Null(ctl.AddComboLine(Combo, new Dictionary<string, string> { ["main"] = "pizza" }));       // not a choice of the slot
        // None of the refused adds leaves a line on the ticket.
        Assert.Empty(ctl.Taking.Value.Lines);
    }

    [Fact]
    public void Equal_lines_merge_per_guest_and_quantity_zero_removes_the_line()
    {
        var (ctl, _) = Controller("http://127.0.0.1:9");
        var first = Add(ctl, Burger);
        // The same item with the same options for the same guest returns the existing line id and
        // raises its quantity to 2.
        Assert.Equal(first, Add(ctl, Burger));
        ctl.SelectGuest(2);
        // After switching to guest 2, the same burger starts a line of its own.
        Assert.NotEqual(first, Add(ctl, Burger));
        Assert.Equal([2d, 1d], ctl.Taking.Value.Lines.Select(l => l.Quantity));
        // A change of −2 takes the merged line from 2 to 0, which removes it.
        ctl.ChangeLineQty(first!, -2);
        Assert.Single(ctl.Taking.Value.Lines);
    }

    [Fact]
    public async Task Discounts_are_bounded_by_the_ticket_and_a_line_discount_lowers_the_line()
    {
        var (ctl, _) = Controller("http://127.0.0.1:9");
        var line = Add(ctl, Burger, 2)!;                                             // 20.00
        // A non-null result is a refusal. An amount of 25 is more than the 20 ticket, and a
        // percent of 120 is over 100.
        Assert.NotNull(await ctl.ApplyCheckDiscountAsync(new PosCheckDiscountRule(PosCheckDiscountRule.Amount, 25, null)));
        Assert.NotNull(await ctl.ApplyCheckDiscountAsync(new PosCheckDiscountRule(PosCheckDiscountRule.Percent, 120, null)));
        // A line comp of 30 is more than the 20 line and is refused, while 50 % is accepted.
        Assert.False((await ctl.SetLineCompAsync(line, new JsonObject { ["type"] = "amount", ["value"] = 30 })).Ok);
        Assert.True((await ctl.SetLineCompAsync(line, new JsonObject { ["type"] = "percent", ["value"] = 50 })).Ok);
        Assert.Null(await ctl.ApplyCheckDiscountAsync(new PosCheckDiscountRule(PosCheckDiscountRule.Amount, 4, null)));
        // Traced: 20 less 50 % is 10, and less the 4 check discount it is 6.
        Assert.Equal(6, ctl.Taking.Value.Total);                                      // 20 − 50 % − 4
    }

    [Fact]
    public async Task A_parked_ticket_comes_back_editable_and_a_refused_send_keeps_the_lines()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, _) = Controller(cloud.ApiBase);
        Add(ctl, Burger, 3);
        // Parking sends the ticket as a draft order and clears the lines from the ticket.
        var parked = await ctl.ParkTicketAsync(CancellationToken.None);
        Assert.NotNull(parked.OrderId);
        Assert.Empty(ctl.Taking.Value.Lines);
        Assert.Equal("draft", cloud.Orders[parked.OrderId!]["status"]!.GetValue<string>());

        ctl.StartAddItems(new Garvora.Core.Models.OrderSummary { OrderId = parked.OrderId!, LocationId = "loc1", Status = "draft" });
        // The draft's lines load after StartAddItems returns, so the test polls for them. They
        // come back as saved lines in draft mode, with a subtotal of 3 × 10 = 30.
        await WaitAsync(() => ctl.Taking.Value.SavedLines.Count == 1);
        Assert.True(ctl.Taking.Value.DraftMode);
        Assert.Equal(30, ctl.Taking.Value.Subtotal);

        // The cloud now answers order calls with status 500, so the send gives no order id, the
        // new line stays on the ticket, and an error is set.
        cloud.OrdersStatus = 500;
        Add(ctl, Burger);
        Assert.Null((await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);
        Assert.Single(ctl.Taking.Value.Lines);
        Assert.NotNull(ctl.Taking.Value.Error);
    }

    /// <summary>
    /// Polls up to 100 times at 20 ms, about two seconds in all, then asserts once more so that a
    /// timeout fails as an assertion.
    /// </summary>
    internal static async Task WaitAsync(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }
}
