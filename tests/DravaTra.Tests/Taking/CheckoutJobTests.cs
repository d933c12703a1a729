/*
 * Runs checkout from start to finish against an in-process CloudApiServer. Register builds a
 * controller whose money API posts to that server, fills its menu with one item and starts a
 * CheckoutHost over a recording Shell. The tests then add lines, check out, confirm and close, and
 * inspect the server's Orders, Payments and Calls. The Shell answers with fixed values: EUR
 * currency, a cashier actor with sub "u1", no debt limit and no terminal. It also records flashes
 * and customer-display lines. The pure CheckoutLogic helpers are checked next to the host with
 * hand-built quotes.
 */
using System.Text.Json.Nodes;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;

namespace DravaTra.Tests.Taking;

public sealed class CheckoutJobTests
{
    /// <summary>
    /// Priced 3.5, so three of them make the 10.5 due asserted in the first test.
    /// </summary>
    private static readonly CdnMenuItem Tea = new() { Id = "tea", Name = "Tea", Price = 3.5, Status = "active" };

    /// <summary>The register shell as the checkout reaches it: it records what the checkout shows and flashes.</summary>
    private sealed class Shell : ICheckoutPorts
    {
        public List<string> Flashes { get; } = [];
        public IReadOnlyList<string> Display { get; private set; } = [];
        /// <summary>
        /// RequestApprovalAsync returns this value, which stays null unless a test sets it.
        /// </summary>
        public ReceiptApproval? Approval { get; set; }
        public void OpenDetail(OrderSummary order) { }
        public void CloseDetail() { }
        public LocationInfo? Location(string locationId) => new() { Id = locationId, Currency = "EUR" };
        public void Flash(string text) => Flashes.Add(text);
        public Task RefreshOrdersAsync() => Task.CompletedTask;
        public ReceiptAudit Audit(ReceiptApproval approval) => new() { Approval = approval };
        public Task<ReceiptApproval?> RequestApprovalAsync(ApprovalKind kind, string detail) => Task.FromResult(Approval);
        public bool? CanApprove => false;
        public CheckoutActor? Actor => new("u1", "Ann", "cashier", null);
        public Task<long?> DebtLimitMinorAsync(string locationId, CancellationToken ct) => Task.FromResult<long?>(null);
        public Task<TerminalInfo?> ProbeTerminalAsync(string locationId, CancellationToken ct) => Task.FromResult<TerminalInfo?>(null);
        public bool CardBusy => false;
        public bool StartCardCharge(CardChargeRequest request) => false;
        public void OfferTipAfter(TipAfterTarget target) { }
        public void ClearTipAfter() { }
        /// <summary>
        /// Keeps the last lines sent, so a test can search them after payment.
        /// </summary>
        public void ShowOnCustomerDisplay(IReadOnlyList<string> lines) => Display = lines;
    }

    /// <summary>
    /// ready becomes ReadyToCreateOrder, and null leaves the host's own behaviour in place. Every
    /// location gets a 0.5 cash rounding rule. Tests run these steps in order: build, add lines,
    /// then CheckoutAsync.
    /// </summary>
    private static (PosOrderController Ctl, CheckoutHost Host, Shell Shell) Register(CloudApiServer cloud, Func<string, CancellationToken, Task<bool>>? ready = null)
    {
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        // The categories are written after StartNewOrder through a with-copy of the Taking record,
        // so the ticket's menu holds only Tea.
        ctl.Taking.Value = ctl.Taking.Value with { Categories = [new CdnCategory { Id = "drinks", Name = "Drinks", Items = [Tea] }] };
        var shell = new Shell();
        var host = new CheckoutHost(ctl, shell, new CheckoutOptions { Locale = "en", ReadyToCreateOrder = ready, CashRoundingOf = _ => new Garvora.Orders.Pay.CashRoundingRule(0.5, false) });
        // Start is called before the host is returned, so every test gets a running host.
        host.Start();
        return (ctl, host, shell);
    }

    /// <summary>
    /// Adds qty of Tea with no modifiers, notes or options.
    /// </summary>
    private static void AddTea(PosOrderController ctl, double qty) =>
        ctl.AddLine(Tea, new Dictionary<string, string>(), [], qty, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());

    [Fact]
    public async Task An_order_is_taken_paid_in_cash_and_the_next_ticket_starts()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // The one open shift belongs to sub "u1", the same sub as Shell.Actor, so InitialShift
        // picks "sh1".
        cloud.OpenShifts = [new JsonObject { ["id"] = "sh1", ["status"] = "open", ["cashier"] = new JsonObject { ["sub"] = "u1", ["name"] = "Ann" }, ["openedAt"] = "2025-03-01T08:00:00Z" }];
        var (ctl, host, shell) = Register(cloud);
        AddTea(ctl, 3);

        await host.CheckoutAsync();
        var paying = host.State.Value.Paying!;
        Assert.True(host.IsPaying);
        Assert.Equal(10.5, paying.Due);
        Assert.Equal("EUR", paying.Currency);
        // The order already exists on the server once checkout opens, before any payment is sent.
        Assert.True(cloud.Orders.ContainsKey(paying.Order.OrderId));

        var shifts = await host.LoadOpenShiftsAsync(paying.Order.LocationId);
        var shiftId = CheckoutLogic.InitialShift(shifts, "u1");
        Assert.Equal("sh1", shiftId);
        Assert.False(CheckoutLogic.PayBlocked(true, shifts, shiftId));
        var figures = CheckoutLogic.Figures(host.Quote, paying.Due, 0, "cash", 0, null);
        Assert.Equal(10.5, figures.Payable);

        // Tendering 20 in cash against 10.5 leaves the 9.5 change asserted below.
        await host.ConfirmAsync(new PayChoice(0, "cash", shiftId, "u1", 20));
        var done = Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress);
        Assert.Equal(10.5, done.Total);
        Assert.Equal("FD 1", done.FiscalText);
        Assert.Equal(9.5, host.State.Value.ResultChange);
        var sent = Assert.Single(cloud.Payments);
        Assert.Equal((paying.Order.OrderId, "cash", 10.5, "sh1"),
            (sent["orderId"]!.GetValue<string>(), sent["method"]!.GetValue<string>(), sent["amount"]!.GetValue<double>(), sent["shiftId"]!.GetValue<string>()));
        // After confirmation the server holds the single cash payment, and the order's
        // paymentStatus reads "paid".
        Assert.Equal("paid", cloud.Orders[paying.Order.OrderId]["paymentStatus"]!.GetValue<string>());
        Assert.Contains(shell.Display, l => l.StartsWith("Paid", StringComparison.Ordinal));

        // Closing the result shuts the sheet and leaves the controller with an empty ticket and no
        // target order, ready for the next one.
        host.CloseResult();
        Assert.False(host.State.Value.Open);
        Assert.Null(ctl.Taking.Value.TargetOrder);
        Assert.Empty(ctl.Taking.Value.Lines);
    }

    [Fact]
    public async Task A_refused_payment_can_be_retried_and_no_order_is_created_without_an_open_shift()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // A ReadyToCreateOrder that answers false stops checkout before paying begins, and no
        // order reaches the server.
        var (ctl, host, _) = Register(cloud, (_, _) => Task.FromResult(false));
        AddTea(ctl, 1);
        await host.CheckoutAsync();
        Assert.False(host.IsPaying);
        Assert.Empty(cloud.Orders);

        (ctl, host, _) = Register(cloud);
        AddTea(ctl, 1);
        await host.CheckoutAsync();
        // An HTTP 500 on orders makes confirmation end in Failed. Once the status is 200 again,
        // RetryAsync completes with the same card method.
        cloud.OrdersStatus = 500;
        await host.ConfirmAsync(new PayChoice(0, "card", null, null));
        Assert.IsType<PaymentProgress.Failed>(host.State.Value.Progress);
        cloud.OrdersStatus = 200;
        await host.RetryAsync();
        Assert.Equal("card", Assert.IsType<PaymentProgress.Done>(host.State.Value.Progress).Method);
    }

    [Fact]
    public void The_payable_takes_the_cash_discount_tip_paid_part_and_rounding()
    {
        // Every quote has a tip of 2. The -0.2 value is set only when the method is cash.
        PayQuote? Quote(string m, double tip) => new(0, 0, null, 2, m == "cash" ? -0.2 : null);
        var cash = CheckoutLogic.Figures(Quote, 20, 5, "cash", 10, null);
        Assert.Equal((2, 1, true, 18.8), (cash.Tip, cash.CashDiscount, cash.DiscountApplied, cash.Payable));
        // The typed tip "1,5" is read with a comma decimal as 1.5 and takes the place of the
        // quote's tip of 2. No cash discount applies to card.
        var card = CheckoutLogic.Figures(Quote, 20, 5, "card", null, "1,5");
        Assert.Equal((1.5, 0, false, 19.5), (card.Tip, card.CashDiscount, card.DiscountApplied, card.Payable));
        // An empty shift list with shifts required gives Gate, while two shifts give Hidden.
        Assert.Equal(ShiftSectionKind.Gate, CheckoutLogic.ShiftSection([], true));
        Assert.Equal(ShiftSectionKind.Hidden, CheckoutLogic.ShiftSection([new CashShiftRecord { Id = "a" }, new CashShiftRecord { Id = "b" }], true));
        Assert.True(CheckoutLogic.PayBlocked(true, null, ""));
        // A cash tender of "5" is below the 18.8 payable, so confirmation is refused.
        Assert.False(CheckoutLogic.CanConfirm(false, false, "cash", CashTender.Resolve("5", 18.8)));
        // A debtLimit of 1500 becomes 150000 minor units, that is ×100.
        Assert.Equal(150_000, CheckoutLogic.DebtLimitMinorOfProfile("""{"debtLimit":1500,"currency":"EUR"}"""));
    }
}
