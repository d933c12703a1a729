/*
 * Reuses the CheckoutFiscalJoinTests helpers to check what CheckoutHost books: a rebooking after a
 * failed booking for a terminal card or a hand-keyed card, the donation in a mixed tender, the
 * amount a fiscal-first receipt printed, cash rounding applied after the cash discount, and a
 * fiscal receipt skipped when the bridge reports no register. Setting OrdersStatus to 503 and then
 * back to 200 makes the first booking fail and the retry succeed.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Icons;
using DravaTra.Money.FiscalFirst;
using DravaTra.Stubs.Bridge;
using DravaTra.Stubs.CloudApi;
using Garvora.Device;
using Garvora.Device.Bridge;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;
using static DravaTra.Tests.Money.CheckoutFiscalJoinTests;

namespace DravaTra.Tests.Money;

/// <summary>What <see cref="CheckoutHost"/> books: the amount, the donation, the cash rounding, and the fiscal receipt of a location without a register.</summary>
public sealed class CheckoutPaysRightTests
{
    [Fact]
    public async Task A_card_charge_booked_again_after_a_failed_booking_leaves_the_card_journal()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        // A fresh temp directory per run keeps journal entries from leaking between runs.
        var journal = new FileJournalStorage(Path.Combine(Path.GetTempPath(), "card-journal-" + Guid.NewGuid().ToString("N")));
        (CardChargeRequest Request, string OpId, CardTerminalPayment Payment, ReaderTip Tip)? approved = null;
        var flow = new CardChargeFlow(new Venue.StandInTerminal(bridge.Port), journal, (r, op, pay, tip) => approved = (r, op, pay, tip), (_, _, _) => { });
        var (_, host, shell) = await PayingAsync(cloud, terminal: new TerminalInfo("t1", "Ingenico", null),
            options: new CheckoutOptions { Locale = "en", CardSettled = flow.Settled });
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));
        await flow.StartAsync(shell.Charge!);
        cloud.OrdersStatus = 503;
        var (request, opId, payment, tip) = approved!.Value;
        // The charge is approved, but booking fails with 503.
        Assert.False(await host.CardApprovedAsync(request, opId, payment, tip));

        cloud.OrdersStatus = 200;
        await host.RetryAsync();
        Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        // Once the retry books the charge, the journal for loc1 is empty.
        Assert.Null(journal.Read("loc1"));
    }

    [Fact]
    public async Task A_card_keyed_by_hand_is_booked_again_after_a_failed_booking_without_a_terminal_charge()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, shell) = await PayingAsync(cloud, terminal: new TerminalInfo("t1", "Ingenico", null));
        cloud.OrdersStatus = 503;
        // A hand-keyed card goes through no terminal, so no charge request is made.
        await host.ConfirmManualCardAsync(new PayChoice(0, "card", null, "u1"));

        cloud.OrdersStatus = 200;
        await host.RetryAsync();
        Assert.Null(shell.Charge);
        // The rebooked payment carries card.manual = true.
        Assert.True(cloud.Payments.Last()["card"]!["manual"]!.GetValue<bool>());
    }

    [Fact]
    public async Task A_mixed_payment_carries_its_donation()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, _) = await PayingAsync(cloud);
        // A tender of 4 + 6.6 = 10.6 covers the 10 bill plus the 0.6 donation.
        await host.ConfirmMixedAsync(0, null, "u1", new PosMixedTender(4, 6.6), new PosPayExtras(null, null, 0.6, "Fund"));
        Assert.Equal(0.6, cloud.Payments.Last()["extras"]!["donation"]!.GetValue<double>());
        Assert.Equal(0.6, host.State.Value.ResultPaper?.Donation);
    }

    [Fact]
    public async Task A_receipt_printed_fiscal_first_books_the_amount_it_printed_and_its_copy_shows_no_cash_rounding()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, _) = await PayingAsync(cloud, cashDiscount: 12, options: new CheckoutOptions { Locale = "en", CashRoundingOf = _ => new CashRoundingRule(1, false) });
        // A pending fiscal-first receipt for 9.4 in cash is placed straight into state.
        host.State.Value = host.State.Value with { FiscalFirst = new FiscalFirstPending(host.State.Value.Paying!.Order.OrderId, "loc1", 9.4, "cash", "77") };
        await host.ConfirmAsync(new PayChoice(0, "cash", null, "u1"));
        // The printed 9.4 is booked, not the discounted and rounded bill, and the copy carries no
        // rounding.
        Assert.Equal(9.4, Amount(cloud));
        Assert.Null(host.State.Value.ResultPaper?.Rounding);
    }

    [Fact]
    public async Task Cash_rounding_lands_the_bill_on_the_step_after_the_cash_discount()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, _) = await PayingAsync(cloud, cashDiscount: 12, options: new CheckoutOptions { Locale = "en", CashRoundingOf = _ => new CashRoundingRule(1, false) });
        await host.ConfirmAsync(new PayChoice(0, "cash", null, "u1", 10));
        // A 12 % cash discount brings 10 down to 8.8, and rounding to a step of 1 makes it 9.
        Assert.Equal(9, Amount(cloud));
    }

    [Fact]
    public async Task A_bridge_answering_that_the_location_has_no_register_skips_the_fiscal_receipt()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var recorder = new FiscalSaleRecorder();
        // The bridge answers 404 with "no_fiscal".
        var sale = recorder.Wrap((_, _, _) => Task.FromResult(LanFiscal.FromHttp(404, """{"error":"no_fiscal"}""")));
        var channel = new PosFiscalChannel(async (l, p, c) => await sale(l, p, c), (_, _) => Task.FromResult<JsonNode?>(null), null);
        var (_, host, _) = await PayingAsync(cloud, fiscal: channel);
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));
        var done = Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        // FiscalOk is null, meaning no outcome, not a failure. The recorder holds nothing.
        Assert.Equal((null, "Fiscal receipt not printed"), (done.FiscalOk, done.FiscalText));
        Assert.Null(recorder.Latest);
    }
}
