using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Host.Shifts;
using DravaTra.Icons;
using DravaTra.Money;
using DravaTra.Money.FiscalFirst;
using DravaTra.Service.Training;
using Garvora.Auth.UI;
using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;

namespace DravaTra.Host;

/// <summary>
/// The payment engine behind the payment sheet. <see cref="CheckoutAsync"/> saves the ticket as an order when needed
/// and opens the sheet on it; a confirm pays it through the money API (<c>orders/pay</c>) with the tender chosen —
/// cash, card (on the terminal, or keyed by hand), cash + card, gift card, corporate account or the guest's tab — and
/// the result stays on the sheet until <see cref="CloseResult"/> starts the next ticket. All state is in
/// <see cref="State"/>.
/// </summary>
public sealed class CheckoutHost : IDisposable
{
    private readonly PosOrderController _ctl;
    private readonly ICheckoutPorts _ports;
    private readonly CheckoutOptions _opt;
    private readonly PosTrainingMode _training;
    private readonly object _gate = new();
    private CancellationTokenSource _life;
    private int _sheetKey;
    private PayChoice? _last;
    private PosMixedTender? _lastMix;
    private TerminalInfo? _terminal;
    private bool _probing;
    private readonly List<(AppliedGiftCard Card, double Amount)> _gift = [];
    private (AppliedCorporate Account, double Amount)? _corporate;
    private (PayChoice Choice, double Amount)? _cardPending;
    private (PayChoice Choice, double Amount, JsonObject Card)? _cardCharged;

    /// <summary>The sheet of <paramref name="controller"/>'s ticket; sales in <paramref name="training"/> (the register's one mode by default) are practice.</summary>
    public CheckoutHost(PosOrderController controller, ICheckoutPorts ports, CheckoutOptions options, PosTrainingMode? training = null)
    {
        _ctl = controller;
        _ports = ports;
        _opt = options;
        _training = training ?? PosTrainingMode.Current;
        _life = CancellationTokenSource.CreateLinkedTokenSource(options.Life);
    }

    public StateCell<CheckoutUi> State { get; } = new(CheckoutUi.Closed);

    /// <summary>A bill is on the payment sheet (paid or not yet).</summary>
    public bool IsPaying => State.Value.Paying is not null;

    /// <summary>The lines frozen on the customer display while a paid result is shown; null otherwise.</summary>
    public IReadOnlyList<string>? FrozenDisplay { get; private set; }

    /// <summary>Starts following the ticket: the customer display shows the live check.</summary>
    public void Start()
    {
        lock (_gate)
            if (_life.IsCancellationRequested) _life = CancellationTokenSource.CreateLinkedTokenSource(_opt.Life);
        _ctl.Taking.Changed += OnTaking;
        RefreshDisplay();
    }

    public void Dispose()
    {
        _ctl.Taking.Changed -= OnTaking;
        _life.Cancel();
    }

    private void OnTaking(TakingUi _) { if (FrozenDisplay is null) RefreshDisplay(); }

    private CancellationToken Life => _life.Token;

    private string Text(string key, string en) => _opt.Text?[key, en] ?? en;

    // ── opening the sheet ──

    /// <summary>
    /// Opens the payment sheet for the ticket: unsent lines are saved first (a new order only where the register may
    /// create one, e.g. with an open shift), none in training. An open sheet is shown again.
    /// </summary>
    public async Task CheckoutAsync()
    {
        if (State.Value.Open) { State.Raise(State.Value); return; }
        var t = _ctl.Taking.Value;
        if (!t.Active || t.Submitting || t.Location is not { } loc) return;
        if (t.TargetOrder is null && t.Lines.Count == 0) return;
        // A practice ticket is saved nowhere: the sheet opens on it as it stands.
        if (_training.Active)
        {
            Open(t.TargetOrder ?? new OrderSummary { OrderId = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()), LocationId = loc.Id, TotalAmount = t.Total },
                t.Currency, t.Total);
            return;
        }
        if (t.TargetOrder is null && _opt.ReadyToCreateOrder is { } ready && !await ready(loc.Id, Life)) return;
        if (t.UnsentCount > 0 || t.TargetOrder is null || t.DraftMode)
        {
            var sent = await _ctl.SubmitTicketAsync(Life);
            if (sent.OrderId is null)
            {
                if (_ctl.Taking.Value.Error is { Length: > 0 } error) _ports.Flash(error);
                return;
            }
        }
        var now = _ctl.Taking.Value;
        if (now.TargetOrder is not { } order) return;
        Open(order, now.Currency, now.Total);
    }

    /// <summary>Opens the sheet again for the ticket's order when it is still unpaid (the sale a restart interrupted); false when there is none.</summary>
    public Task<bool> ResumeOfflineSaleAsync()
    {
        var t = _ctl.Taking.Value;
        if (State.Value.Open || t.TargetOrder is not { } order || t.Location is null
            || order.PaymentStatus is "paid" or "completed" || order.Status is "draft" or "cancelled")
            return Task.FromResult(false);
        Open(order, t.Currency, t.Total);
        return Task.FromResult(true);
    }

    private void Open(OrderSummary order, string ticketCurrency, double due)
    {
        var location = _ports.Location(order.LocationId);
        var currency = location?.Currency is { Length: > 0 } c ? c : ticketCurrency;
        var paying = new PayingState(order, currency, Math.Max(0, due))
        {
            Offline = !_ctl.HostOnline,
            CashDiscountPercent = Number(location, "cashDiscountPercent") ?? 0,
        };
        _gift.Clear();
        _corporate = null;
        _cardPending = null;
        _cardCharged = null;
        _last = null;
        _ports.ClearTipAfter();
        _ports.OpenDetail(order);
        // A receipt printed fiscal-first and still waiting for its money opens the sheet on its block.
        State.Value = new CheckoutUi { Open = true, Paying = paying, SheetKey = Interlocked.Increment(ref _sheetKey), ResultCurrency = currency,
            FiscalFirst = _ctl.FiscalFirstAwaitingOf(order.LocationId, order.OrderId) };
        _ = ProbeTerminalAsync(order.LocationId);
        RefreshDisplay();
    }

    private static double? Number(LocationInfo? location, string key) =>
        location?.UnknownFields?.TryGetValue(key, out var v) == true && v.ValueKind == System.Text.Json.JsonValueKind.Number ? v.GetDouble() : null;

    private async Task ProbeTerminalAsync(string locationId)
    {
        if (_opt.TerminalConfigured?.Invoke(locationId) == false || _probing) return;
        _probing = true;
        try { _terminal = await _ports.ProbeTerminalAsync(locationId, Life); }
        catch (Exception e) when (e is not OperationCanceledException) { _terminal = null; _opt.OnError?.Invoke(e, "card terminal"); }
        finally { _probing = false; }
        State.Raise(State.Value);
    }

    // ── figures ──

    private double PaidSoFar => _gift.Sum(g => g.Amount) + (_corporate?.Amount ?? 0);

    /// <summary>
    /// The quote of the open bill for a method: the ticket's check discount, what stored-value tenders already paid,
    /// and for cash the rounding of what is left after the cash discount to the location's step. Null without a bill.
    /// </summary>
    public PayQuote? Quote(string method, double tip)
    {
        if (State.Value.Paying is not { } p) return null;
        var paid = PaidSoFar;
        double? rounding = null;
        if (method == "cash" && _opt.CashRoundingOf?.Invoke(p.Order.LocationId) is { Step: > 0 and var step } rule)
        {
            var left = Math.Max(0, p.Due - CheckoutLogic.CashDiscount(p.Due, p.CashDiscountPercent, method) + tip - paid);
            var rounded = rule.DownOnly ? Math.Floor(left / step + 1e-9) * step : Math.Round(left / step, MidpointRounding.AwayFromZero) * step;
            rounding = Math.Round(rounded - left, 2, MidpointRounding.AwayFromZero);
        }
        return new PayQuote(_ctl.Taking.Value.CheckDiscountAmount, 0, null, paid, rounding);
    }

    /// <summary>The location's cash rounding rule rounds only down.</summary>
    public bool CashRoundingDownOnly() =>
        State.Value.Paying is { } p && _opt.CashRoundingOf?.Invoke(p.Order.LocationId) is { DownOnly: true };

    // ── card terminal ──

    /// <summary>The terminal's name for the card chip ("Vendor Model"); null when no terminal answers.</summary>
    public string? CardTerminalLabel() => _terminal is { } t ? string.Join(" ", new[] { t.Vendor, t.Model }.Where(s => !string.IsNullOrWhiteSpace(s))) is { Length: > 0 } n ? n : t.DeviceId : null;

    /// <summary>The terminal: none, ready, or waiting for the card.</summary>
    public CardTerminalStatus CardTerminalState() => _terminal is null ? CardTerminalStatus.None
        : _ports.CardBusy || _cardPending is not null ? CardTerminalStatus.Waiting : CardTerminalStatus.Ready;

    // ── confirming ──

    /// <summary>Pays with the choice. A card goes to the terminal when one answers; the result comes back by <see cref="CardApprovedAsync"/>.</summary>
    public async Task ConfirmAsync(PayChoice choice)
    {
        if (State.Value is not { Paying: { } p, Progress: null }) return;
        _last = choice;
        _lastMix = null;
        _cardCharged = null;
        var amount = Payable(p, choice);
        if (choice.Method == "card" && _terminal is { } t && amount > 0 && !_training.Active)
        {
            var request = new CardChargeRequest(p.Order.LocationId, p.Order.OrderId, p.Order.OrderNumber.ToString(CultureInfo.InvariantCulture),
                BillMoney.ToMinor(amount, p.Currency), p.Currency, CardTerminalLabel() ?? t.DeviceId, t.Vendor ?? "", t.DeviceId, ReaderTipRequest.Off);
            _cardPending = (choice, amount);
            if (_ports.StartCardCharge(request)) { State.Raise(State.Value); return; }
            _cardPending = null;
            Set(s => s with { Progress = new PaymentProgress.Failed(Text("PosCardTerminalBusy", "The card terminal did not start the payment.")) });
            return;
        }
        await PayAsync(p, choice, amount, null, null);
    }

    /// <summary>Pays by card keyed on a stand-alone terminal: no terminal charge, the card is booked as paid.</summary>
    public Task ConfirmManualCardAsync(PayChoice choice)
    {
        if (State.Value is not { Paying: { } p, Progress: null }) return Task.CompletedTask;
        _last = choice with { Method = "card" };
        _lastMix = null;
        // The card was charged outside the till: a retry books it again, as one the terminal charged.
        _cardCharged = (_last, Payable(p, _last), new JsonObject { ["manual"] = true });
        return PayAsync(p, _last, _cardCharged.Value.Amount, _cardCharged.Value.Card, null);
    }

    /// <summary>Pays part cash, part card (booked as <c>mixed</c> with both parts and the extras, e.g. the donation the parts add up to).</summary>
    public Task ConfirmMixedAsync(double tip, string? shiftId, string? cashierSub, PosMixedTender? mix, PosPayExtras? extras = null)
    {
        if (State.Value is not { Paying: { } p, Progress: null } || mix is not { Card: { } card }) return Task.CompletedTask;
        _last = new PayChoice(tip, "mixed", shiftId, cashierSub, mix.Cash, extras);
        _lastMix = mix;
        _cardCharged = null;
        var split = new JsonArray(new JsonObject { ["method"] = "cash", ["amount"] = mix.Cash }, new JsonObject { ["method"] = "card", ["amount"] = card });
        return PayAsync(p, _last, Math.Round(mix.Cash + card, 2), null, split);
    }

    /// <summary>Sends the last failed payment again.</summary>
    public async Task RetryAsync()
    {
        if (State.Value is not { Paying: { } p, Progress: PaymentProgress.Failed } || _last is not { } last) return;
        Set(s => s with { Progress = null });
        // A card the terminal already charged is booked again with its record, not charged a second time; once booked,
        // its card journal entry is settled.
        if (_cardCharged is { } charged)
        {
            await PayAsync(p, charged.Choice, charged.Amount, (JsonObject)charged.Card.DeepClone(), null);
            if (State.Value.Progress is PaymentProgress.Done && Str(charged.Card["opId"]) is { } opId) _opt.CardSettled?.Invoke(p.Order.LocationId, opId);
            return;
        }
        await (last.Method == "mixed" && _lastMix is { } mix
            ? ConfirmMixedAsync(last.Tip, last.ShiftId, last.CashierSub, mix, last.Extras)
            : ConfirmAsync(last));
    }

    /// <summary>The card terminal approved: the payment is booked with the terminal's record (and the tip the reader took).</summary>
    public async Task<bool> CardApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        if (_cardPending is not { } pending || State.Value.Paying is not { } p || p.Order.OrderId != request.OrderId) return false;
        _cardPending = null;
        var tip = readerTip.Minor > 0 ? BillMoney.FromMinor(readerTip.Minor, p.Currency) : 0;
        var choice = pending.Choice with { Tip = pending.Choice.Tip + tip };
        var card = payment.ToJson();
        card["opId"] = opId;
        _cardCharged = (choice, pending.Amount + tip, card);
        await PayAsync(p, choice, pending.Amount + tip, card, null);
        return State.Value.Progress is PaymentProgress.Done;
    }

    /// <summary>The cashier or the guest cancelled on the terminal: the sheet returns to the form.</summary>
    public void CardCancelled()
    {
        _cardPending = null;
        State.Raise(State.Value);
    }

    /// <summary>What the sheet's figures ask for: the bill less the cash discount (cash only), plus tip and donation, less what is paid, with the cash rounding; a receipt printed fiscal-first asks for the amount it printed.</summary>
    private double Payable(PayingState p, PayChoice choice) => State.Value.FiscalFirst is { } ff && ff.OrderId == p.Order.OrderId ? ff.Amount :
        Math.Max(0, Math.Round(p.Due - CheckoutLogic.CashDiscount(p.Due, p.CashDiscountPercent, choice.Method) + choice.Tip + (choice.Extras?.Donation ?? 0) - PaidSoFar
            + (choice.Method == "cash" ? Quote("cash", choice.Tip)?.CashRounding ?? 0 : 0), 2));

    private async Task PayAsync(PayingState p, PayChoice choice, double amount, JsonObject? card, JsonArray? split)
    {
        Set(s => s with { Progress = new PaymentProgress.Sending() });
        // A sale in training mode is only counted there: it goes to no card terminal, cloud or fiscal register.
        var training = _training.RecordSale(Math.Round(amount + PaidSoFar, 2));
        var post = _ctl.HostPost;
        if (post is null && !training)
        {
            Set(s => s with { Progress = new PaymentProgress.Failed(Text("PosOffline", "No connection: the payment was not sent.")) });
            return;
        }
        var actor = _ports.Actor;
        var body = new JsonObject
        {
            ["orderId"] = p.Order.OrderId, ["locationId"] = p.Order.LocationId, ["method"] = choice.Method, ["amount"] = amount,
            ["currency"] = p.Currency, ["tip"] = choice.Tip, ["cashReceived"] = choice.CashReceived, ["shiftId"] = choice.ShiftId,
            ["cashierSub"] = choice.CashierSub ?? actor?.Sub, ["card"] = card, ["split"] = split,
            ["actor"] = actor is null ? null : new JsonObject { ["sub"] = actor.Sub, ["name"] = actor.Name, ["role"] = actor.Role, ["ticket"] = actor.Ticket },
            ["giftCards"] = _gift.Count == 0 ? null : new JsonArray([.. _gift.Select(g => (JsonNode)new JsonObject { ["cardId"] = g.Card.CardId, ["amount"] = g.Amount })]),
            ["corporate"] = _corporate is { } c ? new JsonObject { ["accountId"] = c.Account.AccountId, ["amount"] = c.Amount } : null,
            ["extras"] = Extras(choice.Extras),
            ["clientPaymentId"] = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
        };
        JsonNode? reply;
        try { reply = training ? new JsonObject { ["training"] = true } : await post!.PostAsync("orders/pay", body, Life); }
        catch (OperationCanceledException) { Set(s => s with { Progress = null }); return; }
        catch (Exception e)
        {
            _opt.OnError?.Invoke(e, "pay");
            Set(s => s with { Progress = new PaymentProgress.Failed(e.Message) });
            return;
        }
        var total = Math.Round(amount + PaidSoFar, 2);
        var fiscal = reply?["fiscal"] as JsonObject;
        // The sale's receipt goes through the register's fiscal channel (bridge, else relay), as a part payment's does;
        // a receipt printed fiscal-first is not printed again, and was paid by its printed amount with no cash rounding.
        var fiscalFirst = State.Value.FiscalFirst?.OrderId == p.Order.OrderId;
        var sale = _ctl.HostFiscal is { } channel && !training && !fiscalFirst
            ? await channel.SaleAsync(p.Order.LocationId, new JsonObject
            {
                ["type"] = "sale", ["opId"] = p.Order.OrderId, ["orderId"] = p.Order.OrderId, ["method"] = choice.Method, ["amount"] = total,
                ["receipt"] = reply?["receipt"]?.DeepClone(),
            }, Life)
            : null;
        var done = new PaymentProgress.Done(total, choice.Method, choice.Tip, reply?["receiptId"] is JsonValue,
            sale is null ? Str(fiscal?["text"]) : _ctl.FiscalFlashMessage(sale),
            sale is null ? DravaTra.Catalog.ViewJson.Bool(fiscal?["ok"]) : sale.Skipped ? null : sale.Ok);
        var received = choice.Method is "cash" or "mixed" ? choice.CashReceived : null;
        var change = choice.Method == "cash" && received is { } r ? Math.Max(0, Math.Round(r - amount, 2)) : 0;
        var rounding = choice.Method == "cash" && !fiscalFirst ? Quote("cash", choice.Tip)?.CashRounding : null;
        Set(s => s with
        {
            Progress = done, ResultCurrency = p.Currency, ResultCashReceived = received, ResultChange = change,
            ResultOffline = reply?["queued"] is JsonValue q && q.TryGetValue<bool>(out var qv) && qv,
            ResultTraining = reply?["training"] is JsonValue tr && tr.TryGetValue<bool>(out var tv) && tv,
            ResultPaper = new PaidPaper(rounding, choice.Extras?.Donation),
        });
        FrozenDisplay = [Text("PosPaid", "Paid") + " " + BillMoney.Format(total, p.Currency),
            .. change > 0 ? [Text("CashTenderChangeLine", "Change") + " " + BillMoney.Format(change, p.Currency)] : Array.Empty<string>()];
        _ports.ShowOnCustomerDisplay(FrozenDisplay);
        if (!training && choice.Method is "card" or "mixed" && choice.Tip <= 0)
            _ports.OfferTipAfter(new TipAfterTarget(p.Order.OrderId, p.Order.OrderNumber, p.Order.LocationId, choice.ShiftId, p.Currency,
                p.Due, ["card", "cash"], CheckoutLogic.TipPercents));
        try { await _ports.RefreshOrdersAsync(); }
        catch (Exception e) when (e is not OperationCanceledException) { _opt.OnError?.Invoke(e, "refresh orders"); }
    }

    private static JsonObject? Extras(PosPayExtras? x) => x is null ? null : new JsonObject
    {
        ["tenderId"] = x.Custom?.Id, ["fx"] = x.Fx is { } fx ? new JsonObject { ["code"] = fx.Code, ["rate"] = fx.Rate, ["received"] = fx.Received } : null,
        ["donation"] = x.Donation > 0 ? x.Donation : null, ["fund"] = x.Fund,
    };

    private static string? Str(JsonNode? n) => DravaTra.Catalog.ViewJson.Str(n);

    // ── closing ──

    /// <summary>Leaves the result: after a payment the next ticket starts; after a failure the form comes back.</summary>
    public void CloseResult()
    {
        var s = State.Value;
        if (s.Progress is PaymentProgress.Failed) { Set(x => x with { Progress = null }); return; }
        if (s.Progress is not PaymentProgress.Done) return;
        var loc = s.Paying?.Order.LocationId;
        Close();
        _ctl.StartNewOrder(loc);
    }

    /// <summary>Closes the sheet without paying; the bill stays open on the ticket.</summary>
    public void Dismiss()
    {
        if (State.Value.Progress is PaymentProgress.Sending || _cardPending is not null) return;
        Close();
    }

    private void Close()
    {
        _gift.Clear();
        _corporate = null;
        _cardPending = null;
        FrozenDisplay = null;
        _ports.CloseDetail();
        State.Value = CheckoutUi.Closed;
        RefreshDisplay();
    }

    /// <summary>
    /// After a bill was paid elsewhere (the guest paid online, another register): the hand-over is written in the order's
    /// log in <paramref name="domainFolder"/>, a sheet open on it shows it paid, and the ticket holding it starts over.
    /// </summary>
    public void HandOverAfterPay(string orderId, string? domainFolder)
    {
        if (domainFolder is { Length: > 0 } folder) _ = MarkHandedOverAsync(orderId, folder);
        if (State.Value.Paying is { } p && p.Order.OrderId == orderId && State.Value.Progress is null)
        {
            Set(s => s with { Progress = new PaymentProgress.Done(p.Due, p.Order.PaymentMethod ?? "online", 0), ResultCurrency = p.Currency });
            return;
        }
        if (_ctl.Taking.Value.TargetOrder?.OrderId == orderId && !IsPaying)
            _ctl.StartNewOrder(_ctl.Taking.Value.Location?.Id);
    }

    /// <summary>Writes the hand-over in the order's log, as the online orders' "hand over" does, and reads the orders again.</summary>
    private async Task MarkHandedOverAsync(string orderId, string folder)
    {
        var ok = await _ctl.AppendPosLogAsync(folder, orderId, new JsonObject { ["action"] = "pickup_handover" },
            new JsonObject { ["handedOver"] = true, ["handedOverAt"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture) }, Life);
        _ports.Flash(ok ? Text("PosHandedOverToast", "Order handed over") : Text("PosSaveError", "Could not save"));
        try { await _ports.RefreshOrdersAsync(); }
        catch (Exception e) when (e is not OperationCanceledException) { _opt.OnError?.Invoke(e, "refresh orders"); }
    }

    /// <summary>Puts the live check (or the frozen result) on the customer display.</summary>
    public void RefreshDisplay()
    {
        if (FrozenDisplay is { } frozen) { _ports.ShowOnCustomerDisplay(frozen); return; }
        var t = _ctl.Taking.Value;
        var lines = t.AllLines.Select(l => $"{l.Name} × {l.Quantity.ToString("0.###", CultureInfo.InvariantCulture)}  {BillMoney.Format(l.LineTotal, t.Currency)}").ToList();
        if (lines.Count > 0) lines.Add(Text("PosTotal", "Total") + " " + BillMoney.Format(t.Total, t.Currency));
        _ports.ShowOnCustomerDisplay(lines);
    }

    // ── shifts ──

    /// <summary>The open shifts of the bill's location (none without a location).</summary>
    public async Task<IReadOnlyList<CashShiftRecord>> LoadOpenShiftsAsync(string? locationId)
    {
        if (string.IsNullOrEmpty(locationId) || _ctl.HostPost is not { } post) return [];
        return await new CashShiftClient(post).ListOpenShiftsAsync(locationId, Life);
    }

    // ── stored value: gift card, corporate account, guest tab ──

    private double Left(double tip) => State.Value.Paying is { } p ? Math.Max(0, Math.Round(p.Due + tip - PaidSoFar, 2)) : 0;

    /// <summary>Looks up a gift card by its code; the amount suggested is what is left, capped by the balance.</summary>
    public async Task GiftCardLookupAsync(string code, double tip)
    {
        if (State.Value.Paying is not { } p || _ctl.HostPost is not { } post) return;
        Set(s => s with { GiftCard = s.GiftCard with { Busy = true, Error = null } });
        try
        {
            var r = await post.PostAsync("giftcards/lookup", new JsonObject { ["code"] = code, ["locationId"] = p.Order.LocationId }, Life);
            if (Str(r?["cardId"]) is not { } id) throw new InvalidOperationException(Text("StoredValueGcNotFound", "Gift card not found."));
            var balance = r?["balanceMinor"] is JsonValue b && b.TryGetValue<long>(out var bm) ? bm : 0;
            var preview = new GiftCardPreview(id, Str(r?["last4"]), balance, Str(r?["expiresAt"]));
            Set(s => s with { GiftCard = s.GiftCard with { Busy = false, Preview = preview, Suggested = Math.Min(Left(tip), BillMoney.FromMinor(balance, p.Currency)) } });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(s => s with { GiftCard = s.GiftCard with { Busy = false, Error = e.Message, Preview = null } });
        }
    }

    /// <summary>Redeems the amount from the card looked up; the rest of the bill stays to pay. Paying the whole bill books it.</summary>
    public async Task GiftCardApplyAsync(double amount, double tip)
    {
        if (State.Value is not { Paying: { } p, GiftCard.Preview: { } card } || _ctl.HostPost is not { } post) return;
        var take = Math.Min(Math.Round(amount, 2), Math.Min(Left(tip), BillMoney.FromMinor(card.BalanceMinor, p.Currency)));
        if (take <= 0) return;
        Set(s => s with { GiftCard = s.GiftCard with { Busy = true, Error = null } });
        try
        {
            // A training sale takes nothing off the card.
            if (!_training.Active)
                await post.PostAsync("giftcards/redeem", new JsonObject
                {
                    ["cardId"] = card.CardId, ["amount"] = take, ["currency"] = p.Currency, ["orderId"] = p.Order.OrderId,
                    ["opId"] = "gc-" + Guid.NewGuid().ToString("N"),
                }, Life);
            var minor = BillMoney.ToMinor(take, p.Currency);
            _gift.Add((new AppliedGiftCard(card.CardId, card.Last4, minor, Math.Max(0, card.BalanceMinor - minor)), take));
            Set(s => s with { GiftCard = new GiftCardUiState { Applied = [.. _gift.Select(g => g.Card)] } });
            if (Left(tip) <= 0) await PayAsync(p, new PayChoice(tip, "giftcard", null, _ports.Actor?.Sub), 0, null, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(s => s with { GiftCard = s.GiftCard with { Busy = false, Error = e.Message } });
        }
    }

    /// <summary>Corporate accounts are offered while the cloud answers and the bill is not offline.</summary>
    public bool CorporateAvailable() => State.Value.Paying is { Offline: false } && _ctl.HostOnline;

    /// <summary>The corporate account charged on this bill; null when none.</summary>
    public AppliedCorporate? CorporateApplied() => _corporate?.Account;

    /// <summary>Looks up a corporate account by its code; the amount suggested is what is left, capped by what it may spend.</summary>
    public async Task CorporateLookupAsync(string code, double tip)
    {
        if (State.Value.Paying is not { } p || _ctl.HostPost is not { } post) return;
        Set(s => s with { Corporate = s.Corporate with { Busy = true, Error = null } });
        try
        {
            var r = await post.PostAsync("corporate/lookup", new JsonObject { ["code"] = code, ["locationId"] = p.Order.LocationId }, Life);
            if (Str(r?["accountId"]) is not { } id) throw new InvalidOperationException(Text("StoredValueCorpNotFound", "Account not found."));
            long Minor(string k) => r?[k] is JsonValue v && v.TryGetValue<long>(out var m) ? m : 0;
            var preview = new CorporatePreview(id, Str(r?["employeeName"]) ?? "", Str(r?["clientName"]),
                r?["postpaid"] is JsonValue pp && pp.TryGetValue<bool>(out var pv) && pv, Minor("balanceMinor"), Minor("spendableMinor"));
            Set(s => s with { Corporate = new CorporateUiState { Preview = preview, Suggested = Math.Min(Left(tip), BillMoney.FromMinor(preview.SpendableMinor, p.Currency)) } });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(s => s with { Corporate = new CorporateUiState { Error = e.Message } });
        }
    }

    /// <summary>Charges the amount to the account looked up; paying the whole bill books it.</summary>
    public async Task CorporateApplyAsync(double amount, double tip)
    {
        if (State.Value is not { Paying: { } p, Corporate.Preview: { } account } || _corporate is not null) return;
        var take = Math.Min(Math.Round(amount, 2), Math.Min(Left(tip), BillMoney.FromMinor(account.SpendableMinor, p.Currency)));
        if (take <= 0) return;
        _corporate = (new AppliedCorporate(account.AccountId, account.EmployeeName, account.ClientName, BillMoney.ToMinor(take, p.Currency)), take);
        Set(s => s with { Corporate = new CorporateUiState() });
        if (Left(tip) <= 0) await PayAsync(p, new PayChoice(tip, "corporate", null, _ports.Actor?.Sub), 0, null, null);
    }

    /// <summary>Opens the guest-tab tender: the location's tab ledger, the guest directory and the limit.</summary>
    public async Task DebtOpenAsync()
    {
        if (State.Value.Paying is not { } p || _ctl.HostPost is not { } post) return;
        Set(s => s with { Debt = s.Debt with { Loading = true, Error = null, CanApprove = _ports.CanApprove == true } });
        try
        {
            var limit = await _ports.DebtLimitMinorAsync(p.Order.LocationId, Life);
            var r = await post.PostAsync("debts/list", new JsonObject { ["locationId"] = p.Order.LocationId }, Life);
            var records = (r?["records"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(o => Str(o["phone"]) is not null)
                .Select(o => new DebtRecord(Str(o["phone"])!, o["amount"] is JsonValue a && a.TryGetValue<double>(out var d) ? d : 0, Str(o["at"]) ?? "")
                { Name = Str(o["name"]), OrderId = Str(o["orderId"]), LocationId = Str(o["locationId"]) }).ToList();
            var directory = (r?["directory"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(o => Str(o["phone"]) is not null).Select(o => new DirectoryGuest(Str(o["phone"])!, Str(o["name"]))).ToList();
            Set(s => s with { Debt = s.Debt with { Loading = false, Records = records, Directory = directory, LimitMinor = limit } });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(s => s with { Debt = s.Debt with { Loading = false, Error = e.Message } });
        }
    }

    /// <summary>Drops the over-limit question.</summary>
    public void DebtConfirmDismiss() => Set(s => s with { Debt = s.Debt with { Confirm = null } });

    /// <summary>
    /// Puts the bill on the guest's tab. Over the location's limit the cloud asks first (<see cref="DebtUiState.Confirm"/>);
    /// sent again with <paramref name="confirmed"/>, it books — with a manager's approval unless the operator may approve.
    /// </summary>
    public async Task PayDebtAsync(double tip, string? shiftId, string? cashierSub, DebtGuest guest, bool confirmed)
    {
        if (State.Value is not { Paying: { } p, Progress: null } || _ctl.HostPost is not { } post) return;
        var amount = Left(tip);
        ReceiptApproval? approval = null;
        if (confirmed && _ports.CanApprove != true)
        {
            approval = await _ports.RequestApprovalAsync(ApprovalKind.LackLimit, guest.Name ?? guest.Phone);
            if (approval is null) return;
        }
        Set(s => s with { Debt = s.Debt with { Busy = true, Error = null, Confirm = null } });
        try
        {
            // A training sale puts nothing on the guest's tab.
            var r = _training.Active ? null : await post.PostAsync("debts/charge", new JsonObject
            {
                ["locationId"] = p.Order.LocationId, ["orderId"] = p.Order.OrderId, ["phone"] = guest.Phone, ["name"] = guest.Name,
                ["amount"] = amount, ["currency"] = p.Currency, ["confirmed"] = confirmed,
                ["approvedBy"] = approval is null ? null : new JsonObject { ["sub"] = approval.BySub, ["name"] = approval.ByName },
            }, Life);
            if (!confirmed && Str(r?["confirm"]) is { Length: > 0 } question)
            {
                Set(s => s with { Debt = s.Debt with { Busy = false, Confirm = question } });
                return;
            }
            var last = new DebtRecord(guest.Phone, amount, DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture))
            { Name = guest.Name, OrderId = p.Order.OrderId, LocationId = p.Order.LocationId };
            Set(s => s with { Debt = s.Debt with { Busy = false, Last = last } });
            await PayAsync(p, new PayChoice(tip, "debt", shiftId, cashierSub), amount, null, null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(s => s with { Debt = s.Debt with { Busy = false, Error = e.Message } });
        }
    }

    // ── fiscal-first ──

    /// <summary>The card terminal of a fiscal-first receipt is known, so its charge can be tried again.</summary>
    public bool FiscalFirstTerminalKnown() => _terminal is not null;

    /// <summary>A fiscal-first receipt may be paid by the other method (card ↔ cash) when the other is at hand.</summary>
    public bool FiscalFirstOtherAvailable() => State.Value.FiscalFirst is { } ff
        && (FiscalFirstOtherTo(ff) == "cash" || _terminal is not null || _opt.TerminalConfigured?.Invoke(ff.LocationId) == true);

    /// <summary>The method a fiscal-first receipt moves to when its own payment cannot be taken: cash for card, card otherwise.</summary>
    public static string FiscalFirstOtherTo(FiscalFirstPending pending) => pending.Method == "card" ? "cash" : "card";

    private void Set(Func<CheckoutUi, CheckoutUi> change)
    {
        lock (_gate) State.Value = change(State.Value);
    }
}
