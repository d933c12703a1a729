using System.Text.Json.Nodes;
using DravaTra.Design.Texts;
using DravaTra.Stubs.CloudApi;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Live;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Taking;

public sealed class BirthdayGiftTests
{
    private static PosBirthdayGiftModel Model(string apiBase, Action changed) =>
        new(new StaffApi(new HttpClient(), _ => Task.FromResult(apiBase), _ => Task.FromResult("token")).PostAsync, changed, () => new DateTime(2025, 6, 1));

    [Fact]
    public async Task The_gift_is_claimed_once_per_period_applied_to_the_item_line_and_released_again()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // The reward is one "cake" item.
        cloud.BirthdayReward = new JsonObject { ["kind"] = "item", ["itemId"] = "cake" };
        var loaded = new TaskCompletionSource();
        var till = Model(cloud.ApiBase, () => loaded.TrySetResult());

        // The first View starts loading and reports Unavailable. The change callback signals once
        // the reward has arrived.
        Assert.Equal(BirthdayChipKind.Unavailable, till.View("loc1", "+100", true).Kind);
        await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var view = till.View("loc1", "+100", true);
        Assert.Equal((BirthdayChipKind.Available, 2, 2025), (view.Kind, view.Delta, view.Period));

        // The line has quantity 2 and gross 9, so the free unit is worth 9 / 2 = 4.5.
        var plan = PosBirthdayGift.Resolve(view.Reward!, [new BirthdayGiftLine("l1", "cake", 2, 9, false, false)]);
        Assert.Equal(("l1", 4.5), (plan.LineId, plan.Unit));
        var ticket = new List<TicketLine>();
        // The callback receives the dedup key, period and reward, writes the gift discount on the
        // ticket line and returns the applied record, which makes the outcome Applied.
        var outcome = await till.ClaimAsync("loc1", "+100", view.Reward!, null, "Ann", (dedup, period, reward) =>
        {
            ticket.Add(new TicketLine { LineId = "l1", ItemId = "cake", LineDiscount = PosBirthdayGift.LineDiscount(plan.Unit, plan.LineGross, "gift", dedup) });
            return Task.FromResult<BirthdayGiftApplied?>(new BirthdayGiftApplied(dedup, period, "+100", reward, null, "l1"));
        });
        Assert.Equal(BirthdayGiftOutcome.Applied, outcome);
        Assert.Equal(BirthdayChipKind.Applied, till.View("loc1", "+100", true).Kind);
        // The cloud stores the redemption under phone/period along with the staff name.
        Assert.Equal("Ann", cloud.BirthdayRedemptions["+100/2025"]["byName"]!.ToString());

        // another till cannot give it again this period
        var other = Model(cloud.ApiBase, () => { });
        // A second till finds the redemption for this period already taken.
        Assert.Equal(BirthdayGiftOutcome.AlreadyGiven, await other.ClaimAsync("loc1", "+100", view.Reward!, null, null, (_, _, _) => Task.FromResult<BirthdayGiftApplied?>(null)));

        // the gift line is gone from the ticket: syncing releases the redemption
        till.Sync("loc1", null, []);
        Assert.Null(till.Applied);
        for (var i = 0; i < 100 && cloud.BirthdayRedemptions.ContainsKey("+100/2025"); i++) await Task.Delay(50);
        Assert.Empty(cloud.BirthdayRedemptions);
        // a ticket that refuses the discount gives the claim back
        Assert.Equal(BirthdayGiftOutcome.Failed, await other.ClaimAsync("loc1", "+100", view.Reward!, null, null, (_, _, _) => Task.FromResult<BirthdayGiftApplied?>(null)));
        Assert.Empty(cloud.BirthdayRedemptions);
    }

    [Fact]
    public void The_gift_is_blocked_in_order_and_lands_only_where_it_can()
    {
        // The first flag yields Closed even when later flags are set. Coupon shows with the second
        // flag, and None results when the last two flags are false.
        Assert.Equal(BirthdayGiftBlock.Closed, PosBirthdayGift.Blocked(true, false, true, true, true));
        Assert.Equal(BirthdayGiftBlock.Coupon, PosBirthdayGift.Blocked(false, true, false, true, true));
        Assert.Equal(BirthdayGiftBlock.None, PosBirthdayGift.Blocked(false, true, false, false, false));

        var cake = new BirthdayReward("item", "cake", null);
        // No cake line gives NoItem; a cake line already discounted gives ItemDiscounted.
        Assert.Equal(BirthdayGiftRefusal.NoItem, PosBirthdayGift.Resolve(cake, [new("l1", "tea", 1, 3, false, false)]).Refusal);
        Assert.Equal(BirthdayGiftRefusal.ItemDiscounted, PosBirthdayGift.Resolve(cake, [new("l1", "cake", 1, 5, true, false)]).Refusal);
        // A 150 percent reward is capped at 100 and applies to the whole ticket, not to one line.
        var pct = PosBirthdayGift.Resolve(new BirthdayReward("percent", null, 150), [new("l1", "tea", 1, 3, false, false)]);
        Assert.Equal((true, false, 100d), (pct.Ok, pct.IsLine, pct.Pct));
        // The only line has both flags set, so no line can take the discount.
        Assert.Equal(BirthdayGiftRefusal.NoLines, PosBirthdayGift.Resolve(new BirthdayReward("percent", null, 10), [new("g", "cake", 1, 5, true, true)]).Refusal);
        // The discount built by LineDiscount is recognized as a gift and carries the line value
        // 4.5.
        Assert.True(PosBirthdayGift.IsGift(PosBirthdayGift.LineDiscount(9, 4.5, "gift", "r1")));
        Assert.Equal(4.5, PosBirthdayGift.LineDiscount(9, 4.5, "gift", "r1")["value"]!.GetValue<double>());
    }
}
