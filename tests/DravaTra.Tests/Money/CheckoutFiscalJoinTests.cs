/*
 * Runs a real PosOrderController and CheckoutHost against an in-process CloudApiServer, with Shell
 * recording what the host asks of the screen and the card reader. PayingAsync builds a 10 bill
 * from two soups at 5 and starts checkout. If a terminal is given, it waits for the terminal state
 * to leave None. Each test then confirms a payment and reads the cloud's payments, calls and logs,
 * the host's progress, or the fiscal channel's calls. CheckoutPaysRightTests imports Shell,
 * PayingAsync and Amount through a static using.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Service.Training;
using DravaTra.Stubs.CloudApi;
using Garvora.Auth.Orders;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;
using Garvora.Orders.Signals;
using Garvora.Orders.State;

namespace DravaTra.Tests.Money;

/// <summary>Payment through <see cref="CheckoutHost"/> as the register joins it: the sheet's figures, the fiscal channel, the hand-over.</summary>
public sealed class CheckoutFiscalJoinTests
{
    /// <summary>
    /// Priced at 5, so the two portions added in PayingAsync make the 10 bill every amount below
    /// starts from.
    /// </summary>
    private static readonly CdnMenuItem Soup = new() { Id = "soup", Name = "Soup", Price = 5, Status = "active" };

    /// <summary>
    /// Every port is a stub. Shell records tip-after offers and clears, the last card charge
    /// request and flashed texts. cashDiscount reaches the host as a location field, and terminal
    /// is whatever the probe returns.
    /// </summary>
    internal sealed class Shell(double cashDiscount, TerminalInfo? terminal) : ICheckoutPorts
    {
        public List<TipAfterTarget> TipOffers { get; } = [];
        public int TipClears { get; private set; }
        public CardChargeRequest? Charge { get; private set; }
        public List<string> Flashes { get; } = [];
        public void OpenDetail(OrderSummary order) { }
        public void CloseDetail() { }
        /// <summary>
        /// Every location id gets EUR and the cash discount percent as a raw "cashDiscountPercent"
        /// JSON field.
        /// </summary>
        public LocationInfo? Location(string locationId) => new()
        {
            Id = locationId, Currency = "EUR",
            UnknownFields = new() { ["cashDiscountPercent"] = JsonSerializer.SerializeToElement(cashDiscount) },
        };
        public void Flash(string text) => Flashes.Add(text);
        public Task RefreshOrdersAsync() => Task.CompletedTask;
        public ReceiptAudit Audit(ReceiptApproval approval) => new() { Approval = approval };
        /// <summary>
        /// Approval requests always come back null, and CanApprove is false.
        /// </summary>
        public Task<ReceiptApproval?> RequestApprovalAsync(ApprovalKind kind, string detail) => Task.FromResult<ReceiptApproval?>(null);
        public bool? CanApprove => false;
        public CheckoutActor? Actor => new("u1", "Ann", "cashier", null);
        public Task<long?> DebtLimitMinorAsync(string locationId, CancellationToken ct) => Task.FromResult<long?>(null);
        public Task<TerminalInfo?> ProbeTerminalAsync(string locationId, CancellationToken ct) => Task.FromResult(terminal);
        public bool CardBusy => false;
        /// <summary>
        /// Stores the request and reports the charge as started; no reader is involved.
        /// </summary>
        public bool StartCardCharge(CardChargeRequest request) { Charge = request; return true; }
        public void OfferTipAfter(TipAfterTarget target) => TipOffers.Add(target);
        public void ClearTipAfter() => TipClears++;
        public void ShowOnCustomerDisplay(IReadOnlyList<string> lines) { }
    }

    internal static async Task<(PosOrderController Ctl, CheckoutHost Host, Shell Shell)> PayingAsync(CloudApiServer cloud, double cashDiscount = 0,
        PosFiscalChannel? fiscal = null, TerminalInfo? terminal = null, PosTrainingMode? training = null, CheckoutOptions? options = null)
    {
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1", Fiscal = fiscal },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with { Categories = [new CdnCategory { Id = "mains", Name = "Mains", Items = [Soup] }] };
        // Quantity 2 of Soup at 5 makes the bill 10.
        ctl.AddLine(Soup, new Dictionary<string, string>(), [], 2, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        var shell = new Shell(cashDiscount, terminal);
        var host = new CheckoutHost(ctl, shell, options ?? new CheckoutOptions { Locale = "en" }, training);
        host.Start();
        await host.CheckoutAsync();
        // Waits at most 50 × 10 ms for the terminal probe to register. Without a terminal the loop
        // does not run.
        for (var i = 0; i < 50 && terminal is not null && host.CardTerminalState() == CardTerminalStatus.None; i++) await Task.Delay(10);
        return (ctl, host, shell);
    }

    /// <summary>
    /// Reads "amount" from the last payment the cloud received.
    /// </summary>
    internal static double Amount(CloudApiServer cloud) => cloud.Payments.Last()["amount"]!.GetValue<double>();

    [Fact]
    public async Task Cash_change_and_the_amount_sent_take_the_donation_and_the_cash_discount()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, _) = await PayingAsync(cloud);
        // Tendered 20 with a donation of 1: the booked amount is 10 + 1 = 11, and the change is 20
        // − 11 = 9.
        await host.ConfirmAsync(new PayChoice(0, "cash", null, "u1", 20, new PosPayExtras(null, null, 1, "Fund")));
        Assert.Equal((11, 9), (Amount(cloud), host.State.Value.ResultChange));

        (_, host, _) = await PayingAsync(cloud, cashDiscount: 10);
        // A 10 % cash discount brings 10 down to 9, so 20 tendered gives 11 change.
        await host.ConfirmAsync(new PayChoice(0, "cash", null, "u1", 20));
        Assert.Equal((9, 11), (Amount(cloud), host.State.Value.ResultChange));
    }

    [Fact]
    public async Task The_sale_goes_through_the_fiscal_channel_and_a_refused_one_stays_recorded_for_retry()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var recorder = new FiscalSaleRecorder();
        var sent = new List<JsonObject>();
        // The LAN sale always fails with "shift_closed". Wrapping it with the recorder keeps the
        // failed sale findable by order id.
        var channel = new PosFiscalChannel(recorder.Wrap((_, body, _) => { sent.Add(body); return Task.FromResult<LanSaleOutcome>(new LanSaleOutcome.Failed("shift_closed")); }),
            (_, _) => Task.FromResult<JsonNode?>(null), null);
        var (_, host, _) = await PayingAsync(cloud, fiscal: channel);
        var orderId = host.State.Value.Paying!.Order.OrderId;
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));

        // The payment still completes; only the fiscal part reports a failure.
        var done = Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        Assert.Equal((false, "Fiscal receipt failed: shift_closed"), (done.FiscalOk, done.FiscalText));
        // The channel was called exactly once, with the order id and the full 10.
        Assert.Equal((orderId, 10d), (Assert.Single(sent)["orderId"]!.GetValue<string>(), sent[0]["amount"]!.GetValue<double>()));
        Assert.Equal(orderId, recorder.Find(orderId)?.OpId);
    }

    [Fact]
    public async Task An_order_whose_receipt_was_printed_fiscal_first_opens_on_its_block_and_is_paid_without_a_second_receipt()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // The "fiscalFirst" field marks a receipt already printed, for 10 in cash, with fiscal
        // number 77.
        var order = new OrderSummary
        {
            OrderId = "o_ff", LocationId = "loc1", TotalAmount = 10, Status = "open", PaymentStatus = "unpaid",
            UnknownFields = new() { ["fiscalFirst"] = JsonSerializer.SerializeToElement(new { amount = 10, method = "cash", fiscalNo = "77" }) },
        };
        // Most dependencies are null. Only Orders is set, by reflection, so the monitor holds this
        // one order.
        var monitor = new OrdersMonitorController(null!, null!, null!, null!, null!, null!, null, (_, _) => Task.FromResult(true), () => false);
        typeof(OrdersMonitorController).GetProperty(nameof(OrdersMonitorController.Orders))!.SetValue(monitor, OrdersUi.Empty with { Orders = [order] });
        var sent = 0;
        var channel = new PosFiscalChannel((_, _, _) => { sent++; return Task.FromResult<LanSaleOutcome?>(new LanSaleOutcome.Success(null)); },
            (_, _) => Task.FromResult<JsonNode?>(null), null);
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, Fiscal = channel, Orders = new OrdersMonitorPosHost(monitor) },
            new PosControllerOptions { Locale = "en" });
        ctl.StartAddItems(order);
        var host = new CheckoutHost(ctl, new Shell(0, null), new CheckoutOptions { Locale = "en" });

        await host.CheckoutAsync();
        // Checkout picks up the fiscal-first block from the order, with its number.
        Assert.Equal(("o_ff", "77"), (host.State.Value.FiscalFirst?.OrderId, host.State.Value.FiscalFirst?.FiscalNo));
        await host.ConfirmAsync(new PayChoice(0, "cash", null, "u1"));
        Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        // One payment was booked for the order, and the fiscal channel was never called.
        Assert.Equal(("o_ff", 0), (Assert.Single(cloud.Payments)["orderId"]!.GetValue<string>(), sent));
    }

    [Fact]
    public async Task A_card_charge_asks_the_reader_for_no_tip_and_the_tip_after_offers_card_and_cash()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (_, host, shell) = await PayingAsync(cloud, terminal: new TerminalInfo("t1", "Ingenico", "Move5000"));
        // Probing a terminal made the host clear any tip-after offer once during checkout.
        Assert.Equal(1, shell.TipClears);
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));
        var request = shell.Charge!;
        // The reader is asked for no tip. After approval, the tip-after offer lists both card and
        // cash.
        Assert.Equal(ReaderTipRequest.Off, request.TipMode);
        var payment = new CardTerminalPayment("op1", "Ingenico Move5000", "Ingenico", "t1", 1000, "EUR", "tx1", null, null, null, null, false);
        Assert.True(await host.CardApprovedAsync(request, "op1", payment, ReaderTip.Of(request.TipMode, null)));
        Assert.Equal(["card", "cash"], Assert.Single(shell.TipOffers).Methods);
    }

    [Fact]
    public async Task A_charged_card_whose_booking_failed_is_booked_again_on_retry_not_charged_again()
    {
        // No using here, because the test disposes the cloud midway so the booking fails.
        var cloud = await CloudApiServer.StartAsync();
        var (_, host, shell) = await PayingAsync(cloud, terminal: new TerminalInfo("t1", "Ingenico", null));
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));
        var payment = new CardTerminalPayment("op1", "Ingenico", "Ingenico", "t1", 1000, "EUR", "tx1", null, null, null, null, false);
        await cloud.DisposeAsync();
        // The card is approved, but booking with the cloud gone fails, so this returns false.
        Assert.False(await host.CardApprovedAsync(shell.Charge!, "op1", payment, ReaderTip.Of(ReaderTipRequest.Off, null)));
        await host.RetryAsync();
        // After the retry the terminal is still Ready and progress is Failed: the retry repeated
        // only the booking, which still had no cloud.
        Assert.Equal(CardTerminalStatus.Ready, host.CardTerminalState());
        Assert.IsType<PaymentProgress.Failed>(host.State.Value.Progress);
    }

    [Fact]
    public async Task A_sale_in_training_mode_is_counted_there_and_reaches_no_terminal_cloud_or_fiscal_register()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var training = new PosTrainingMode();
        // Training is bound to loc1 and enabled before checkout, so the host sees it from the
        // start.
        training.Bind(null, "loc1");
        training.Enable(null, () => { });
        var fiscal = 0;
        var channel = new PosFiscalChannel((_, _, _) => { fiscal++; return Task.FromResult<LanSaleOutcome?>(new LanSaleOutcome.Success(null)); },
            (_, _) => Task.FromResult<JsonNode?>(null), null);
        var (_, host, shell) = await PayingAsync(cloud, fiscal: channel, terminal: new TerminalInfo("t1", "Ingenico", null), training: training);
        await host.ConfirmAsync(new PayChoice(0, "card", null, "u1"));

        Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        Assert.True(host.State.Value.ResultTraining);
        // No card charge, no cloud payment and no fiscal call were made. Training counted one sale
        // of 10.
        Assert.Equal((null, 0, 0, 1, 10d), (shell.Charge, cloud.Payments.Count, fiscal, training.State!.Sales, training.State.Total));

        (_, host, _) = await PayingAsync(cloud, training: training);
        // A gift card preview with balance 500 is placed straight into state. The card covers 5,
        // and the rest is paid as debt.
        host.State.Value = host.State.Value with { GiftCard = new GiftCardUiState { Preview = new GiftCardPreview("gc1", "1234", 500, null) } };
        await host.GiftCardApplyAsync(5, 0);
        await host.PayDebtAsync(0, null, "u1", new DebtGuest("+100", "Ann"), false);
        Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        // None of the order, gift-card redeem or debt-charge calls reached the cloud.
        Assert.DoesNotContain(cloud.Calls, c => c.Call is "POST /orders" or "POST /giftcards/redeem" or "POST /debts/charge");
    }

    [Fact]
    public async Task A_paid_order_handed_over_is_written_handed_over_in_its_log()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, host, shell) = await PayingAsync(cloud);
        var orderId = host.State.Value.Paying!.Order.OrderId;
        // The payment sheet is dismissed before the hand-over.
        host.Dismiss();
        host.HandOverAfterPay(orderId, "users/o1/locations/loc1/orders");
        // The flash is the sign that the hand-over finished; the loop waits up to about 1 s for
        // it.
        for (var i = 0; i < 100 && shell.Flashes.Count == 0; i++) await Task.Delay(10);

        var log = Assert.Single(cloud.PosLogs);
        // One log entry in the given folder with action "pickup_handover". The order is flagged
        // handedOver, and the controller no longer targets it.
        Assert.Equal(("users/o1/locations/loc1/orders", "pickup_handover"), (log["folder"]!.GetValue<string>(), log["entry"]!["action"]!.GetValue<string>()));
        Assert.True(cloud.Orders[orderId]["handedOver"]!.GetValue<bool>());
        Assert.Equal(["Order handed over"], shell.Flashes);
        Assert.Null(ctl.Taking.Value.TargetOrder);
    }
}
