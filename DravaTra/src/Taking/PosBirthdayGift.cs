using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Design.Texts;
using Garvora.Orders.Live;
using Garvora.UI.Controls;

namespace DravaTra.Taking;

/// <summary>Why the birthday gift cannot be given on this ticket now.</summary>
public enum BirthdayGiftBlock
{
    None,
    /// <summary>The order is being sent, or is paid, cancelled or completed.</summary>
    Closed,
    NoCustomer,
    /// <summary>A manual discount other than the gift is on the bill.</summary>
    Discount,
    Coupon,
    /// <summary>A line already carries a loyalty gift.</summary>
    GiftLine,
}

/// <summary>Why the reward cannot land on the ticket's lines.</summary>
public enum BirthdayGiftRefusal
{
    None,
    /// <summary>The reward is neither an item nor a percent.</summary>
    NoReward,
    /// <summary>The gift item is not on the ticket.</summary>
    NoItem,
    /// <summary>The gift item is on the ticket but every such line already has a discount.</summary>
    ItemDiscounted,
    /// <summary>A percent off, but the ticket has no line to take it off.</summary>
    NoLines,
}

/// <summary>
/// Where the gift lands: one unit of a line (<see cref="IsLine"/>, its unit price and the line's gross) or a percent off
/// the whole bill (<see cref="Pct"/>); or why it cannot.
/// </summary>
public sealed record BirthdayGiftPlan(BirthdayGiftRefusal Refusal, string? LineId = null, double Unit = 0, double LineGross = 0, double Pct = 0)
{
    public bool Ok => Refusal == BirthdayGiftRefusal.None;
    public bool IsLine => LineId is not null;
}

/// <summary>
/// The rules of the guest's birthday gift on a ticket: when it may be given, where it lands (a free unit of the gift
/// item or a percent off the bill), the discount it leaves, and its wording.
/// </summary>
public static class PosBirthdayGift
{
    /// <summary>The mark a gift's line discount carries.</summary>
    public const string GiftKey = "loyaltyGift";

    /// <summary>The first reason that keeps the gift off the ticket, in the order the checks are listed; None when it may be given.</summary>
    public static BirthdayGiftBlock Blocked(bool closed, bool hasCustomer, bool otherDiscount, bool coupon, bool giftLine) =>
        closed ? BirthdayGiftBlock.Closed
        : !hasCustomer ? BirthdayGiftBlock.NoCustomer
        : otherDiscount ? BirthdayGiftBlock.Discount
        : coupon ? BirthdayGiftBlock.Coupon
        : giftLine ? BirthdayGiftBlock.GiftLine
        : BirthdayGiftBlock.None;

    /// <summary>The flash for a block; null when nothing blocks.</summary>
    public static string? BlockText(PosBirthdayTexts t, BirthdayGiftBlock block) => block switch
    {
        BirthdayGiftBlock.Closed => t.BlockClosed,
        BirthdayGiftBlock.NoCustomer => t.BlockNoCustomer,
        BirthdayGiftBlock.Discount => t.BlockDiscount,
        BirthdayGiftBlock.Coupon => t.BlockCoupon,
        BirthdayGiftBlock.GiftLine => t.BlockGiftLine,
        _ => null,
    };

    /// <summary>
    /// Where the reward lands on <paramref name="lines"/>: an item reward takes one unit off the first line of that item
    /// without a discount; a percent reward goes on the bill when it has a line. The gift line itself never counts.
    /// </summary>
    public static BirthdayGiftPlan Resolve(BirthdayReward reward, IReadOnlyList<BirthdayGiftLine> lines)
    {
        var open = lines.Where(l => !l.IsGift && l.Quantity > 0).ToList();
        if (!string.IsNullOrEmpty(reward.ItemId))
        {
            var same = open.Where(l => l.ItemId == reward.ItemId).ToList();
            if (same.Count == 0) return new BirthdayGiftPlan(BirthdayGiftRefusal.NoItem);
            if (same.FirstOrDefault(l => !l.Discounted) is not { } line) return new BirthdayGiftPlan(BirthdayGiftRefusal.ItemDiscounted);
            var unit = Math.Round(line.GrossTotal / Math.Max(1, line.Quantity), 2, MidpointRounding.AwayFromZero);
            return new BirthdayGiftPlan(BirthdayGiftRefusal.None, line.LineId, Math.Min(unit, line.GrossTotal), line.GrossTotal);
        }
        if (reward.Percent is not (> 0 and var pct)) return new BirthdayGiftPlan(BirthdayGiftRefusal.NoReward);
        return open.Count == 0
            ? new BirthdayGiftPlan(BirthdayGiftRefusal.NoLines)
            : new BirthdayGiftPlan(BirthdayGiftRefusal.None, Pct: Math.Min(pct, 100));
    }

    /// <summary>The flash for a refusal; <paramref name="itemName"/> is the gift item's name.</summary>
    public static string RefusalText(PosBirthdayTexts t, BirthdayGiftRefusal refusal, string itemName) => refusal switch
    {
        BirthdayGiftRefusal.NoItem => PosBirthdayTexts.Fill(t.RefusalNoItem, ("item", itemName)),
        BirthdayGiftRefusal.ItemDiscounted => PosBirthdayTexts.Fill(t.RefusalItemDiscounted, ("item", itemName)),
        BirthdayGiftRefusal.NoLines => t.RefusalNoLines,
        _ => t.RefusalNoReward,
    };

    /// <summary>What is given: the item's name, or the percent off.</summary>
    public static string GiftText(PosBirthdayTexts t, BirthdayReward reward, Func<string, string> nameOf) =>
        !string.IsNullOrEmpty(reward.ItemId) ? nameOf(reward.ItemId)
        : PosBirthdayTexts.Fill(t.GiftPercent, ("percent", (reward.Percent ?? 0).ToString("0.##", CultureInfo.InvariantCulture)));

    /// <summary>How far the birthday is: today, in N days, N days ago.</summary>
    public static string WhenText(PosBirthdayTexts t, int delta) =>
        delta == 0 ? t.WhenToday
        : PosBirthdayTexts.Fill(delta > 0 ? t.WhenIn : t.WhenAgo, ("days", Math.Abs(delta).ToString(CultureInfo.InvariantCulture)));

    /// <summary>
    /// The line discount of an item gift: one unit's price (never above the line's gross) off, with the reason, the gift
    /// mark and the redemption's reference.
    /// </summary>
    public static JsonObject LineDiscount(double unit, double lineGross, string reason, string redeemRef) => new()
    {
        ["type"] = "amount",
        ["value"] = Math.Round(Math.Clamp(unit, 0, Math.Max(0, lineGross)), 2, MidpointRounding.AwayFromZero),
        ["reason"] = reason,
        [GiftKey] = true,
        ["redeemRef"] = redeemRef,
    };

    /// <summary>The bill discount of a percent gift.</summary>
    public static PosCheckDiscountRule OrderRule(double pct, string reason) =>
        new(PosCheckDiscountRule.Percent, Math.Round(Math.Clamp(pct, 0, 100), 2), reason);

    /// <summary>Whether a line discount is a loyalty gift.</summary>
    public static bool IsGift(JsonObject? lineDiscount) =>
        lineDiscount?[GiftKey] is JsonValue v && v.TryGetValue(out bool gift) && gift;

    /// <summary>The reference a redemption is filed under: <paramref name="known"/> when given, else a new one.</summary>
    public static string NewRedeemRef(string? known) =>
        string.IsNullOrWhiteSpace(known) ? "bday-" + Guid.NewGuid().ToString("N") : known.Trim();

    /// <summary>The chip's caption for the gift's state; null when there is no chip (no gift for this guest).</summary>
    public static string? ChipLabel(PosBirthdayTexts t, BirthdayChipView view, Func<string, string> nameOf) => view.Kind switch
    {
        BirthdayChipKind.Available when view.Reward is { } r => PosBirthdayTexts.Fill(t.ChipAvailable, ("gift", GiftText(t, r, nameOf))),
        BirthdayChipKind.Applied when view.Applied is { } a => PosBirthdayTexts.Fill(t.ChipApplied, ("gift", GiftText(t, a.Reward, nameOf))),
        BirthdayChipKind.Used => t.ChipUsed,
        BirthdayChipKind.Retry => t.ChipRetry,
        _ => null,
    };
}
