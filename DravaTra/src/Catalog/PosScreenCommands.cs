/*
 * Works out, for each command id a taking screen can lay out, whether it appears and whether it is
 * enabled, plus an optional badge count. Each id maps to a Rule. State looks the rule up, drops
 * the command when its module is absent or when a core command meets a non-taking context, then
 * evaluates the rule's predicates against a PosCommandContext. Zone runs a screen view's ids for
 * one zone through State, keeping the view's order. Many ticket rules read HasLines, HasOrder,
 * LiveOrder, NewTicket and MoveLinesOption, which WithTicket derives from the taking UI and
 * service mode, so those rules see whatever facts the context carries.
 */
using DravaTra.Controller;
using DravaTra.Money.Comp;
using DravaTra.OrderLifecycle;
using DravaTra.Service.QuickMenu;

namespace DravaTra.Catalog;

/// <summary>
/// The commands a screen can show, and when each is on. A command belongs either to the taking screen itself (its state
/// follows the ticket, the shift and the network) or to a module that announces itself with named facts
/// (<c>sku.screen</c>, <c>payLink.on</c>, …): without its module's facts such a command is not on this screen at all.
/// </summary>
public static class PosScreenCommands
{
    /// <summary>
    /// Module null marks a core command, gated on the context being a taking screen. Otherwise it
    /// names the module that ctx.HasModule must report before the command exists at all. Enabled
    /// decides the on/off state. Badge is optional, and a rule without one reports 0.
    /// </summary>
    private sealed record Rule(string? Module, Func<PosCommandContext, bool> Enabled, Func<PosCommandContext, int>? Badge = null);

    /// <summary>
    /// Shared predicates reused by many rules below, so commands with the same condition stay in
    /// step when one of them changes.
    /// </summary>
    private static readonly Func<PosCommandContext, bool> Always = _ => true;
    /// <summary>
    /// HasLines counts sent lines too (see WithTicket). A ticket whose lines are all already sent
    /// still enables discount, repeat and similar commands.
    /// </summary>
    private static readonly Func<PosCommandContext, bool> Lines = c => c.HasLines;
    /// <summary>
    /// True whenever a target order exists, whether or not it is live; merge and completeNoPayment
    /// add the LiveOrder check on top.
    /// </summary>
    private static readonly Func<PosCommandContext, bool> Order = c => c.HasOrder;
    /// <summary>
    /// Cash operations need an open shift that is not busy. cashDrawerOpen deliberately uses only
    /// ShiftOpen, so the drawer can still open while the shift is busy.
    /// </summary>
    private static readonly Func<PosCommandContext, bool> Shift = c => c.ShiftOpen && !c.ShiftBusy;
    /// <summary>
    /// Only network state matters here. Rules that combine online with ticket or shift facts
    /// (cancelOrder, promoCode, giftCardSale) spell the condition out inline.
    /// </summary>
    private static readonly Func<PosCommandContext, bool> Online = c => c.Online;

    /// <summary>
    /// The ordinal comparer makes ids case-sensitive, so "Pay" is unknown and State returns null
    /// for it. Module rules read only the facts their module announces through Flag and Number,
    /// plus shared facts such as Online or CanHallAdmin. For example, qrPay is on only when
    /// qr.providers is set and money.due is above 0; a due of 0 or less leaves it visible but
    /// disabled.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Rule> Rules = new Dictionary<string, Rule>(StringComparer.Ordinal)
    {
        // the ticket
        ["newOrder"] = new(null, c => !c.NewTicket),
        ["sendKitchen"] = new(null, c => c.CanSubmit),
        ["pay"] = new(null, c => c.Checkout && c.HasLines && c.ShiftOpen),
        ["payButton"] = new(null, c => c.Checkout && c.HasLines && c.ShiftOpen),
        ["payCash"] = new(null, c => c.Checkout && c.HasLines && c.ShiftOpen),
        ["payCard"] = new(null, c => c.Checkout && c.HasLines && c.ShiftOpen),
        ["fastCheckout"] = new(null, c => c.FastCheckout && c.Checkout && c.HasLines && c.ShiftOpen),
        ["precheck"] = new(null, Order),
        ["discount"] = new(null, Lines),
        ["lineDiscount"] = new(null, Lines),
        ["clearTicket"] = new(null, c => c.DiscardOption && c.HasLines),
        ["parkTicket"] = new(null, c => c.HasLines && !c.HasOrder),
        ["moveLines"] = new(null, c => c.MoveLinesOption && c.HasOrder),
        ["merge"] = new(null, c => c.HasOrder && c.LiveOrder),
        ["splitBill"] = new(null, Order),
        ["guestCount"] = new(null, Always),
        ["openOrders"] = new(null, Always, c => c.OpenBillsCount),
        ["onlineOrdersOpen"] = new(null, Always, c => c.HandoffCount),
        ["readyQueue"] = new(null, Always, c => c.HandoffCount),
        ["cancelOrder"] = new(null, c => c.HasOrder && c.Online),
        ["reopen"] = new(null, Online),
        ["completeNoPayment"] = new(null, c => c.HasOrder && c.LiveOrder),
        ["repeat"] = new(null, Lines),
        ["fireCourse"] = new(null, Order),
        ["rush"] = new(null, Order),
        ["kitchenReprint"] = new(null, Order),
        ["promoCode"] = new(null, c => c.HasLines && c.Online),
        ["customerLookup"] = new(null, Always),
        ["customerLast"] = new(null, Always),
        ["itemInfo"] = new(null, Always),
        ["priceCheck"] = new(null, Always),
        ["code"] = new(null, Always),
        ["touchNumpad"] = new(null, Always),
        ["tipAfter"] = new(null, c => c.TipAfterOpen),
        ["dineInToGo"] = new(null, Order),
        ["repeatRound"] = new(null, Order),
        ["reseat"] = new(null, Order),
        ["layaway"] = new(null, Always),
        ["printReceipt"] = new(null, Always),
        ["billQr"] = new(null, Order),
        ["giftCardRedeem"] = new(null, c => c.Checkout && c.CanSubmit),
        ["debtTender"] = new(null, c => c.Checkout && c.CanSubmit),
        ["mixedTender"] = new(null, c => c.Checkout && c.CanSubmit),
        ["corporateTender"] = new(null, c => c.Checkout && c.CanSubmit),
        // the shift and the till
        ["xReport"] = new(null, Shift),
        ["closeCashShift"] = new(null, Shift),
        ["cashIn"] = new(null, Shift),
        ["cashOut"] = new(null, Shift),
        ["cashDrop"] = new(null, Shift),
        ["cashDrawerOpen"] = new(null, c => c.ShiftOpen),
        ["receiptsHistory"] = new(null, Always),
        ["lastReceipt"] = new(null, Always),
        ["receiptSend"] = new(null, Always),
        ["refundQuick"] = new(null, Always),
        ["giftCardSale"] = new(null, c => c.ShiftOpen && c.Online),
        ["debtRepay"] = new(null, c => c.ShiftOpen && c.Online),
        ["membershipSale"] = new(null, Always),
        ["posWriteoff"] = new(null, c => !c.HasOrder && c.HasLines),
        ["offlineQueueStatus"] = new(null, Always),
        ["stopList"] = new(null, Always),
        ["lockScreen"] = new(null, Always),
        ["switchCashier"] = new(null, Always),
        ["refreshPosData"] = new(null, Online),
        ["hardware"] = new(null, Always),
        ["designMode"] = new(null, c => c.CanHallAdmin),
        ["reservationsOpen"] = new(null, c => c.CanHallAdmin || c.Taking),
        ["tableTimeline"] = new(null, c => c.CanHallAdmin || c.Taking),
        // modules (on the screen only while their handler announces them)
        ["skuPick"] = new("sku", c => c.Flag("sku.target") && c.Flag("sku.matrix") && c.Flag("sku.editable")),
        ["qtyMultiplier"] = new("sticky", Always),
        ["stickyVariant"] = new("sticky", Always, c => c.Flag("sticky.armed") ? 1 : 0),
        ["compItem"] = new("comp", Lines),
        ["equalSplit"] = new("equal", c => c.Number("money.due") > 0),
        ["qrPay"] = new("qr", c => c.Flag("qr.providers") && c.Number("money.due") > 0),
        ["payLinkSend"] = new("payLink", c => c.Flag("payLink.on") && c.Number("payLink.due") > 0),
        ["bnplPay"] = new("bnpl", c => c.Flag("bnpl.methods") && c.Number("money.due") > 0),
        ["serialCapture"] = new("serial", c => c.Flag("serial.target") && !c.Flag("serial.locked")),
        ["labelPrint"] = new("labelPrint", Always),
        ["returnCredit"] = new("returnCredit", c => c.Flag("returnCredit.enabled")),
        ["returnNetwork"] = new("netret", c => c.Flag("netret.available") && c.Flag("netret.enabled")),
        ["printQueueOpen"] = new("pq", c => c.Flag("pq.bridgeLinked")),
        ["waitlistOpen"] = new("waitlist", Always),
        ["webLinks"] = new("wl", Always),
        ["adScreen"] = new("ad", c => !c.Flag("ad.forbidden")),
        ["staffTimeClock"] = new("clock", c => c.Flag("clock.self") || c.Flag("clock.hall")),
        ["staffBreak"] = new("clock", c => c.Flag("clock.self")),
        ["keypad"] = new("keypad", c => c.CanHallAdmin),
        ["arrange"] = new("arrange", c => c.Flag("arrange.armed") || (c.CanHallAdmin && c.Flag("arrange.tiles"))),
        ["orderReadyCall"] = new("orderReady", Always),
        ["daySummary"] = new("daySummary", Always),
        ["quickMenuEdit"] = new("quickMenu", c => c.CanHallAdmin),
        ["quickTileSave"] = new("quickMenu", c => PosQuickMenuCommands.WhySave(c) is null),
        ["parcelHandover"] = new("parcel", c => c.Flag("parcel.pickupPoint")),
        ["schoolPay"] = new("school", c => c.Flag("school.education")),
        ["appointmentCheckout"] = new("appt", c => c.Flag("appt.vertical")),
        ["bookVisit"] = new("appt", c => c.Flag("appt.visit")),
        ["openAmountItem"] = new("freePrice", c => c.Flag("freePrice.openAmount")),
        ["linePriceOverride"] = new("freePrice", Lines),
        ["advance"] = new("advance", c => c.Flag("advance.ru") && c.HasLines),
        ["paymentAdjust"] = new("paymentAdjust", c => c.Flag("paymentAdjust.on")),
        ["fiscalDebts"] = new("feature", c => c.Number("feature.fiscalDebts") > 0),
        ["fiscalOps"] = new("feature", c => c.Flag("feature.ru")),
        ["precheckLang"] = new("feature", c => c.Flag("feature.guestLangs")),
        ["giftCardBalance"] = new("feature", Online),
        ["tipsDeclare"] = new("feature", Always),
        ["payConfirmReceived"] = new("payConfirmReceived", c => c.Flag("payConfirmReceived.awaiting")),
        ["kitchenMsg"] = new("kitchen", Order),
        ["kitchenPause"] = new("kp", Always),
        ["comboConfigure"] = new("kitchen", c => c.Flag("kitchen.combo")),
        ["riskHistory"] = new("life", c => PosLifecycleCommands.WhyOff("riskHistory", c) is null),
        ["staffMealOrder"] = new("comp", c => PosCompCommands.WhyOff(PosCompCommands.StaffMealOrder, c) is null),
        ["roomCharge"] = new("room", c => c.Flag("room.hotel")),
        ["barPreauth"] = new("preauth", c => c.Flag("preauth.tab") && c.Flag("preauth.terminal")),
        ["giftCardLoad"] = new("giftCardLoad", c => !c.Flag("giftCardLoad.busy")),
        ["stockReserve"] = new("stockReserve", Always),
        ["networkStock"] = new("stockReserve", c => c.Flag("stockReserve.selectedLine")),
        ["stockTools"] = new("stockTools", Always),
        ["lastCaller"] = new("lc", c => c.Flag("lc.location") && !c.Flag("lc.noJournal") && c.Online),
        ["managerAssist"] = new("assist", c => !c.Flag("assist.cooling")),
        ["assignStaff"] = new("lineStaff", Lines),
        ["trainingToggle"] = new("training", Always),
        ["giftReceipt"] = new("giftReceipt", Always),
        ["taxFree"] = new("taxFree", c => c.Flag("taxFree.available")),
    };

    /// <summary>Whether the screen knows the command at all.</summary>
    public static bool IsSupported(string id) => Rules.ContainsKey(id);

    /// <summary>
    /// The command's state now; null when the screen does not know it, when the context is not a taking screen's, or
    /// when its module is not on this screen.
    /// </summary>
    public static PosCommandState? State(string id, PosCommandContext ctx)
    {
        // An id with no rule yields null rather than a disabled state, so Zone silently drops it
        // from the screen.
        if (!Rules.TryGetValue(id, out var rule)) return null;
        // The module check runs before Enabled, so a module's Flag and Number facts are never
        // consulted when it is absent. For example, payLinkSend without the payLink module gives
        // null, not a disabled button.
        if (rule.Module is { } module && !ctx.HasModule(module)) return null;
        // Only core commands require Taking. A module command still gets a state on a non-taking
        // context as long as its module is present.
        if (rule.Module is null && !ctx.Taking) return null;
        // A missing Badge counts as 0. For example, openOrders with OpenBillsCount 3 shows badge
        // 3, and stickyVariant shows 1 only while sticky.armed is set.
        return new PosCommandState(id, rule.Enabled(ctx), rule.Badge?.Invoke(ctx) ?? 0);
    }

    /// <summary>The commands the screen lays in <paramref name="zone"/>, in its order, each with its state; unknown ids are left out.</summary>
    public static IReadOnlyList<PosCommandState> Zone(PosScreenView screen, string zone, PosCommandContext ctx) =>
        [.. screen.Ids(zone).Select(id => State(id, ctx)).OfType<PosCommandState>()];

    /// <summary>The ticket's facts: lines, order, whether the ticket is new and the order live.</summary>
    public static PosCommandContext WithTicket(PosCommandContext ctx, TakingUi ui, PosServiceMode mode) => ctx with
    {
        HasLines = ui.Lines.Count > 0 || ui.SentLines.Count > 0,
        HasOrder = ui.TargetOrder is not null,
        LiveOrder = ui.TargetOrder is { } o && !ui.DraftMode && o.Status is not ("completed" or "cancelled" or "closed"),
        NewTicket = ui.TargetOrder is null && ui.Lines.Count == 0,
        MoveLinesOption = ctx.MoveLinesOption && (mode == PosServiceMode.Table || ui.Table is not null),
    };
}
