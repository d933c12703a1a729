using System.Threading;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Paper;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>
/// Friend settle — the client's split before recording the order (kassa.en-part-*, 7.121).
///
/// The quote is the first payment's <see cref="PaymentPlan"/> (always the terminal's); what remains
/// falls to the next. Cash browses instantly, card reads the screen; the server records the
/// client's sum as a payment leg with shares_minor and settles when the remainder reaches zero.
///
/// It mirrors <see cref="PosFriendPay"/> as much as the difference allows: a quote that may mean
/// "nothing to pay" (nothing to show); one share per open, shifts fetched at the first quote, the
/// card awaited on its seat, a settled share confirming from its remembered receipt. <c>Want</c>
/// re-asks the server after the browse delay and <c>EnsureQuotedAsync</c> lets the summary's close
/// settle without a second level. A quote that may change on its own is never attached to a click.
/// </summary>
public sealed class PosEqualSplitPay : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;

    public StateCell<EqualSplitUi?> State { get; } = new(null);

    /// <summary>How long the split must rest before the server is asked again.</summary>
    public TimeSpan RequoteDelay { get; set; } = TimeSpan.FromMilliseconds(250);

    /// <summary>The quote source — the controller by default, overridable as a test seam.</summary>
    public Func<OrderSummary, int, string, CancellationToken, Task<EqualPartQuote>> QuoteSource { get; set; }

    private DravaTra.Money.EqualSplitTexts _texts = DravaTra.Money.EqualSplitTexts.ForLocale("en");

    /// <summary>The signature of the share last charged and the part id issued for it.</summary>
    private (string Signature, string Id)? _partKey;
    private (EqualSplitUi Ui, string Id)? _cardCtx;

    /// <summary>A charge approved for the open summary but unfinished (card declined at booking); a
    /// click re-confirms it from its remembered receipt.</summary>
    private (string OrderId, string PartId, System.Text.Json.Nodes.JsonObject Terminal)? _approvedCard;

    /// <summary>The browse split's pending re-quote — cancel, gen.</summary>
    private CancellationTokenSource? _pending;

    /// <summary>Bumped for every request that must win — a re-quote and the settling one alike.</summary>
    private int _gen;

    public PosEqualSplitPay(PosSession session, PosCardModel card, PosOperatorModel op)
    {
        _session = session;
        _card = card;
        _op = op;
        QuoteSource = (o, n, l, ct) => _session.Controller.EqualPartQuoteAsync(o, n, l, ct);
    }

    /// <summary>Open the split for the order: one quote at one part, the cashier's shift resolved.
    /// Returns false when there is nothing to show (the quote refused with a reason, or no open shift
    /// — the summary stays without the button).</summary>
    public async Task<bool> OpenAsync(
        OrderSummary order, int parts, DravaTra.Money.EqualSplitTexts t)
    {
        if (State.Value is { Busy: true })
        {
            // The same summary may not be opened twice while a share is in flight.
            return false;
        }

        _texts = t;
        CashShiftRecord? shift;
        try
        {
            shift = await _session.Controller.CurrentShiftAsync(order.LocationId, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("equal-split", "смена для доли", ex);
            shift = null;
        }

        // A failed lookup, a closed shift and an open shift with a blank id all end the same way:
        // a flash and no summary.
        if (shift is not { IsOpen: true } || string.IsNullOrWhiteSpace(shift.Id))
        {
            _session.ShowFlash(PosAppStrings.ServiceGuestPayNoShift);
            return false;
        }

        // No generation is passed, so this first quote is never superseded and a refusal flashes
        // and clears the state instead of writing an Error.
        return await QuoteAsync(order, parts, shift.Id, shift.Cashier?.Sub);
    }

    /// <summary>The next share: parts plus one, clamped to the indices already settled.</summary>
    public static EqualSplit.Share Reshare(EqualSplit.Share quoted, int parts, string currency)
        => EqualSplit.Compute(quoted.RemainingMinor, parts: parts,
            alreadyPaid: Math.Max(0, quoted.Index - 1), currency: currency);

    /// <summary>Browse to another split's share — synchronously, from the quoted pennies, no money
    /// moving. The new share is shown at once and NOT fresh; the debounced requote asks the server
    /// for its plan — only then can it settle. Returns false when nothing changes.</summary>
    public bool Want(int parts, DravaTra.Money.EqualSplitTexts t)
    {
        var ui = State.Value;
        if (ui is null || ui.Busy)
        {
            return false;
        }

        // A request of 1 becomes 2, and 45 becomes 30.
        parts = Math.Clamp(parts, 2, 30);
        // The split cannot drop below the index of the share being paid, and the same count would
        // change nothing.
        if (parts == ui.Share.Parts || parts < ui.Share.Index)
        {
            return false;
        }

        _texts = t;
        // Bumping the generation here discards any quote still in flight before the locally
        // computed share is shown.
        CancelPending();
        // Fresh false keeps ConfirmAsync inert until the server's plan for this split lands.
        State.Value = ui with
        {
            Share = Reshare(ui.Share, parts, ui.Currency),
            Fresh = false,
            Error = null,
        };

        var cts = new CancellationTokenSource();
        _pending = cts;
        _ = RequoteLaterAsync(parts, cts.Token);
        return true;
    }

    private async Task RequoteLaterAsync(int parts, CancellationToken ct)
    {
        try
        {
            await Task.Delay(RequoteDelay, ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // The delay can finish just as a cancel arrives, so the token is checked again.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        await RefreshAsync(parts);
    }

    /// <summary>Settle the open summary: when the quote is not fresh — the split moved, went offline
    /// or refused per-share — await a fresh one before showing the settling level. False keeps the
    /// summary open with its error.</summary>
    public async Task<bool> EnsureQuotedAsync(DravaTra.Money.EqualSplitTexts t)
    {
        var ui = State.Value;
        if (ui is null || ui.Busy)
        {
            return false;
        }

        _texts = t;
        // A pending requote is dropped even when the quote is fresh, or it could replace the state
        // after settling starts.
        CancelPending();
        if (ui.Fresh && ui.Error is null)
        {
            return true;
        }

        // The result is read back from State, because RefreshAsync reports failure by setting
        // Error or clearing the state.
        await RefreshAsync(ui.Share.Parts);
        var after = State.Value;
        return after is { Busy: false, Fresh: true, Error: null };
    }

    private async Task<bool> RefreshAsync(int parts)
    {
        if (State.Value is not { } ui || ui.Busy)
        {
            return false;
        }

        // The generation is taken before the offline check, so even an offline refresh supersedes
        // an older request.
        var gen = ++_gen;
        if (!_session.Network.IsOnline()) // без сети — только предупреждение, не ошибка (7.107)
        {
            // Offline keeps the browsed share visible but not fresh, so it cannot be paid.
            State.Value = ui with { Error = _texts.Offline, Fresh = false };
            return false;
        }

        return await QuoteAsync(ui.Order, parts, ui.ShiftId, ui.CashierSub, gen);
    }

    /// <summary>Cancel whatever re-quote is still pending; any in-flight download may not apply.</summary>
    private void CancelPending()
    {
        // The bump happens even with nothing pending, so a RefreshAsync already awaiting its quote
        // loses.
        _gen++;
        var pending = _pending;
        if (pending is not null)
        {
            _pending = null;
            pending.Cancel();
            pending.Dispose();
        }
    }

    private async Task<bool> QuoteAsync(
        OrderSummary order, int parts, string shiftId, string? cashierSub, int? gen = null)
    {
        // A generation marks a call from inside an open summary. Without one, refusals go to a
        // flash.
        var inWindow = gen is not null;
        EqualPartQuote quote;
        try
        {
            quote = await QuoteSource(order, parts, _texts.PartLine, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("equal-split", "расчёт доли", ex);
            // A newer request owns the state, so a superseded failure stays silent.
            if (Superseded())
            {
                return false;
            }

            return Refuse(_session.Network.IsOnline() ? PosAppStrings.PosSaveError : _texts.Offline,
                inWindow);
        }

        if (Superseded())
        {
            return false;
        }

        var currency = _session.CurrencyOf(order.LocationId);
        // Terminal presence is captured at quote time, not at click time.
        var terminal = _card.Terminal.Value is not null;
        switch (quote)
        {
            case EqualPartQuote.Ready ready:
                State.Value = new EqualSplitUi(order, ready.Share, ready, currency, shiftId,
                    cashierSub, terminal, Fresh: true);
                return true;
            case EqualPartQuote.WholeRemainder whole:
                // kassa.en-last: the remainder is one part — pay it whole (7.123).
                State.Value = new EqualSplitUi(order, whole.Share, null, currency, shiftId,
                    cashierSub, terminal, Fresh: true);
                return true;
            case EqualPartQuote.Blocked:
                return Refuse(_texts.Blocked, inWindow);
            case EqualPartQuote.Nothing:
                return Refuse(PosAppStrings.ServiceGuestPayNothing, inWindow);
            case EqualPartQuote.Refused refused:
                return Refuse(refused.Text, inWindow);
            default:
                // Any other answer closes the summary without a flash.
                State.Value = null; // Unavailable — offline/timeout «не удалось», не «ошибка»
                return false;
        }

        bool Superseded()
        {
            if (!inWindow)
            {
                return false;
            }

            // The request is stale once the generation moved on, a payment started, the summary
            // closed or another order opened.
            if (gen == _gen && State.Value is { Busy: false } now)
            {
                return now.Order.OrderId != order.OrderId;
            }

            return true;
        }
    }

    /// <summary>The quote says no to this settle — inside the summary it is a message it carries
    /// itself; outside it a flash, and the card opens no summary.</summary>
    private bool Refuse(string text, bool inWindow)
    {
        if (inWindow && State.Value is { Busy: false } ui)
        {
            State.Value = ui with { Error = text, Fresh = false };
            return false;
        }

        _session.ShowFlash(text);
        State.Value = null;
        return false;
    }

    public void Dismiss()
    {
        if (State.Value is { Busy: false })
        {
            // Dismissing is ignored while the reader charges this share, so the approval still
            // finds its context.
            if (_card.Flow.Busy && _cardCtx is not null)
            {
                return;
            }

            CancelPending();
            State.Value = null;
            _approvedCard = null;
        }
    }

    /// <summary>The GUID of the part — income rows and a post-crash confirmation dedupe on it. The
    /// key is the exact share and method chosen; changing method (card → cash) creates a new part
    /// (7.121).</summary>
    private string PartIdFor(EqualSplitUi ui, string method)
    {
        // Example signature: "A1|card|2500|4|2". A retry of the same share and method reuses the
        // part id so the server dedupes it.
        var signature =
            $"{ui.Order.OrderId}|{method}|{ui.Share.ShareMinor}|{ui.Share.Parts}|{ui.Share.Index}";
        if (_partKey is { } key && key.Signature == signature)
        {
            return key.Id;
        }

        // Any change of order, method, amount, split or index yields a fresh part id.
        var id = GuestCheck.NewPartId();
        _partKey = (signature, id);
        return id;
    }

    /// <summary>Charge the open share through the payment method the cashier chose. A share whose
    /// remembered receipt shows the terminal already approved it settles on the first click (the
    /// browsing's requote revives the disabled Pay); otherwise the 6.24 prompt. Card finishes when
    /// its answer arrives (see <see cref="ApprovedAsync"/>).</summary>
    public async Task ConfirmAsync(string method, DravaTra.Money.EqualSplitTexts t)
    {
        if (State.Value is not { Busy: false, Fresh: true, Quote: not null } ui)
        {
            return;
        }

        _texts = t;
        // A remembered approval settles as card with its own part id and receipt, whatever method
        // was clicked.
        if (_approvedCard is { } approved && approved.OrderId == ui.Order.OrderId)
        {
            _ = await RunAsync(ui, "card", approved.PartId, approved.Terminal);
            return;
        }

        var id = PartIdFor(ui, method);
        if (method == "card")
        {
            // With no terminal, or the reader already busy, the click does nothing.
            if (_card.Terminal.Value is not { } t1 || _card.Flow.Busy)
            {
                return;
            }

            var request = new CardChargeRequest(ui.Order.LocationId, ui.Order.OrderId,
                ui.Order.OrderNumber > 0
                    ? ui.Order.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : null,
                ui.Quote.Plan.AmountMinor, ui.Currency.ToUpperInvariant(),
                PosCardModel.Label(t1), t1.Vendor ?? PosCardModel.Label(t1), "",
                ReaderTipRequest.Off); // чаевые не входят в долю
            // The context is set before Charge so ApprovedAsync can find it, and it is cleared
            // when the charge is not started.
            _cardCtx = (ui, id);
            if (!_card.Charge(request, this))
            {
                _cardCtx = null; // уже идёт ожидание — этот ручей позже промолчит
            }

            return;
        }

        await RunAsync(ui, method, id, terminal: null);
    }

    private async Task<bool> RunAsync(
        EqualSplitUi ui, string method, string partId, System.Text.Json.Nodes.JsonObject? terminal)
    {
        // Busy blocks Open, Want, EnsureQuoted, Dismiss and Confirm until the payment returns.
        State.Value = ui with { Busy = true, Error = null };
        try
        {
            var outcome = await _session.Controller.PayEqualPartAsync(ui.Order, ui.Quote!,
                method, partId, ui.ShiftId, ui.CashierSub, _op.BuildAudit(), terminal,
                _session.Life);
            if (outcome is GuestPartOutcome.Done done)
            {
                // The next share must get a new part id.
                _partKey = null;
                _approvedCard = null; // доля погашена; следующему open — новый approved-ключ
                State.Value = null;
                var paidPart = DravaTra.Money.EqualSplitTexts.Fill(
                    DravaTra.Money.EqualSplitTexts.Fill(_texts.PartOf,
                        "n", ui.Share.Index.ToString(System.Globalization.CultureInfo.CurrentCulture)),
                    "total", ui.Share.Parts.ToString(System.Globalization.CultureInfo.CurrentCulture));
                _session.ShowFlash($"{_texts.Paid}: {paidPart} · "
                    + $"{OrderDisplay.FormatPrice(done.Plan.Total, ui.Currency)} · "
                    + _session.Controller.FiscalFlashMessage(done.Fiscal));
                return true;
            }

            // The part key and any approval stay, so the next click resends the same part id.
            State.Value = ui with { Busy = false, Error = PosAppStrings.ServiceGuestPayFailed };
            return false; // сбоя провода среди исходов нет — «не удалось», а не «ошибка»
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("equal-split", "оплата доли", ex);
            State.Value = ui with { Busy = false, Error = PosAppStrings.ServiceGuestPayFailed };
            return false;
        }
    }

    /// <summary>The terminal approved the open share's card (7.122).</summary>
    public async Task<bool> ApprovedAsync(
        CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        if (_cardCtx is not { } ctx)
        {
            return false; // карта — только отсюда
        }

        // The context is cleared first, so a second approval for the same charge returns false.
        _cardCtx = null;
        var terminal = payment.ToJson();
        // The approval is remembered before booking, so a failed booking can be confirmed again
        // from this receipt.
        _approvedCard = (ctx.Ui.Order.OrderId, ctx.Id, terminal);
        return await RunAsync(ctx.Ui, "card", ctx.Id, terminal);
    }

    public void Cancelled() => _cardCtx = null;
}
