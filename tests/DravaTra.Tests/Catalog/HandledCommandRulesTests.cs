/*
 * Guards the link between the screen's command handlers and the rule table in PosScreenCommands.
 * Every command id the order screen runs, or a catalogue places, must have a rule. Module commands
 * must switch on only from the facts their own handlers publish. Facts are added to a
 * PosCommandContext with With(key, value), and State returns null when a command has no place on
 * the screen.
 */
using DravaTra.Catalog;
using DravaTra.Design.Model;

namespace DravaTra.Tests.Catalog;

public sealed class HandledCommandRulesTests
{
    /// <summary>Every id OrderTakingView runs: RunCommandNow, the template commands and the CommandHandlers list.</summary>
    private static readonly string[] Handled =
    [
        // RunCommandNow
        "onlineOrdersOpen", "readyQueue", "reservationsOpen", "xReport", "cashIn", "cashOut", "cashDrop", "closeCashShift",
        "switchCashier", "hardware", "offlineQueueStatus", "refreshPosData", "code", "newOrder", "parkTicket", "receiptsHistory",
        "refundQuick", "lastReceipt", "receiptSend", "giftCardSale", "debtRepay", "giftCardRedeem", "debtTender", "moveLines",
        "repeatRound", "clearTicket", "posWriteoff", "discount", "qtyMultiplier", "precheck", "reseat", "customerLookup",
        "customerLast", "mixedTender",
        // template commands
        "openOrders", "fastCheckout", "repeat", "printReceipt", "stopList", "fireCourse", "splitBill", "kitchenMsg", "tipAfter",
        // handlers
        "corporateTender", "itemInfo", "dineInToGo", "cashDrawerOpen", "priceCheck", "designMode", "lockScreen", "keypad",
        "arrange", "printQueueOpen", "webLinks", "adScreen", "kitchenPause", "lastCaller", "daySummary", "managerAssist",
        "equalSplit", "qrPay", "bnplPay", "parcelHandover", "networkStock", "stockReserve", "appointmentCheckout", "bookVisit",
        "returnNetwork", "skuPick", "serialCapture", "schoolPay", "taxFree", "roomCharge", "barPreauth", "waitlistOpen",
        "staffTimeClock", "staffBreak", "cancelOrder", "reopen", "completeNoPayment", "riskHistory", "rush", "kitchenReprint",
        "comboConfigure", "advance", "membershipSale", "layaway", "tableTimeline", "merge", "compItem", "staffMealOrder",
        "touchNumpad", "orderReadyCall", "stockTools", "giftReceipt", "assignStaff", "quickTileSave", "quickMenuEdit",
        "stickyVariant", "labelPrint", "trainingToggle", "giftCardLoad", "returnCredit", "openAmountItem", "linePriceOverride",
        "paymentAdjust", "payLinkSend", "payConfirmReceived", "giftCardBalance", "lineDiscount", "promoCode", "tipsDeclare",
        "fiscalOps", "fiscalDebts", "precheckLang", "sendKitchen", "billQr", "payCash", "payCard",
    ];

    [Fact]
    public void Every_command_the_screen_handles_or_a_catalogue_places_has_a_rule()
    {
        // Both catalogues are filtered to entries of kind "command", since only those ids go
        // through PosScreenCommands.
        var placed = PosScreenCatalog.All.Where(e => e.Kind == "command").Select(e => e.Id)
            .Concat(PosDesignCatalog.SaleElements.Where(e => e.Kind == "command").Select(e => e.Id));
        // Asserting an empty result makes a failure list exactly the ids that have no rule.
        Assert.Empty(Handled.Concat(placed).Where(id => !PosScreenCommands.IsSupported(id)));
    }

    [Fact]
    public void Module_commands_follow_the_facts_their_own_handler_announces()
    {
        // The base context is taking an order while online, and each check below adds only the
        // facts one command reads.
        var ctx = new PosCommandContext { Taking = true, Online = true };
        // Null means the command is not shown at all, and false means it is shown but disabled.
        bool? On(string id, PosCommandContext c) => PosScreenCommands.State(id, c)?.Enabled;

        Assert.Null(On("schoolPay", ctx));                                                  // no school facts, not on the screen
        Assert.True(On("schoolPay", ctx.With("school.education", true)));
        Assert.True(On("parcelHandover", ctx.With("parcel.pickupPoint", true)));
        // An appointment vertical with no visit yet: checkout is on because it opens the visit,
        // and booking stays off until the appt.visit fact is true.
        var vertical = ctx.With("appt.vertical", true).With("appt.visit", false);
        Assert.True(On("appointmentCheckout", vertical));                                   // it opens the visit
        Assert.False(On("bookVisit", vertical));
        Assert.True(On("bookVisit", vertical.With("appt.visit", true)));
        var screen = ctx.With("keypad.screen", true).With("quickMenu.screen", true);
        // These are the same screen facts plus CanHallAdmin, and keypad and quick-menu editing
        // turn on only with this right.
        var admin = screen with { CanHallAdmin = true };
        Assert.False(On("keypad", screen));
        Assert.False(On("quickMenuEdit", screen));
        Assert.True(On("keypad", admin));
        Assert.True(On("quickMenuEdit", admin));
        Assert.False(On("quickTileSave", screen.With("quickMenu.target", true)));           // saving a tile needs the right too
        Assert.True(On("quickTileSave", admin.With("quickMenu.target", true)));
        Assert.True(On("qrPay", ctx.With("qr.providers", true).With("money.due", 12)));     // its own facts, not the pay link's
        Assert.False(On("roomCharge", ctx.With("room.hotel", false)));
        // networkStock follows the stockReserve.selectedLine fact, so it is off until a line is
        // selected.
        Assert.False(On("networkStock", ctx.With("stockReserve.selectedLine", false)));
        Assert.True(On("networkStock", ctx.With("stockReserve.selectedLine", true)));
        Assert.False(On("arrange", ctx.With("arrange.tiles", true)));                       // needs the hall-admin right
        Assert.True(On("arrange", ctx.With("arrange.armed", true)));                        // armed, it can always be turned off
    }
}
