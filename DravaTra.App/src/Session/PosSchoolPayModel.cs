using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Service.School;

namespace DravaTra.App.Session;

/// <summary>
/// PointOfSale school payment (§4.8.8): find a contact’s family by child name / phone /
/// number, let the cashier pick the payer and the amount (invoice/balance/split), take the tender and book it into the family and
/// the current shift. Section-off ⇒ an unavailable state, no “RPC-unavailable errors”
/// from UI.
/// </summary>
public sealed class PosSchoolPayModel : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosShiftModel _shift;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;

    private (string Fp, string OpId)? _payOp;
    private (string Fp, string OpId)? _refundOp;
    private PayCtx? _cardCtx;
    private PayCtx? _retry;
    private int _searchSeq;

    public PosSchoolPayModel(
        PosSession session, PosShiftModel shift, PosCardModel card, PosOperatorModel op)
    {
        _session = session;
        _shift = shift;
        _card = card;
        _op = op;
    }

    public StateCell<SchoolPayUi?> State { get; } = new(null);

    public DravaTra.Service.School.PosSchoolPayTexts T =>
        DravaTra.Service.School.PosSchoolPayTexts.ForLocale(_session.Locale);

    /// <summary>The tender’s §4.7.1 charge is at the lane: block the close of the
    /// overlay while it’s in flight — otherwise the charge would come to a payment that doesn’t exist.</summary>
    public bool CardBusy => _card.Flow.Busy && _cardCtx != null;

    private DravaTra.Service.School.PosSchoolClient Client => new(_session.StaffApi.GetAsync, _session.StaffApi.PostAsync);

    private void Set(Func<SchoolPayUi, SchoolPayUi> f)
    {
        var u = State.Value;
        // Every change bumps Version. When the overlay is already closed, Set does nothing, so
        // late async results after Dismiss or Finish are dropped.
        if (u != null) State.Value = f(u) with { Version = u.Version + 1 };
    }

    /// <summary>
    /// The location of the current taking is preferred over the session's current location.
    /// </summary>
    private LocationInfo? Location =>
        _session.Controller.Taking.Value.Location ?? _session.CurrentLocation;

    // ── overlay ────────────────────────────────────────────────────────

    public void Open()
    {
        if (State.Value != null) return;
        var loc = Location?.Id;
        if (loc == null) return;       // pay from the point of sale → it’s an order, not this
        // A new overlay starts with no pay or refund ids, so nothing from an earlier session is
        // taken for a repeat.
        _payOp = _refundOp = null;
        _retry = null;
        State.Value = new SchoolPayUi(loc, _session.CurrencyOf(loc), false, false);
    }

    public void Dismiss()
    {
        var cur = State.Value;
        // Closing is refused while a pay or refund call or a card charge is running. Closing then
        // would drop the state that the result or the approved charge needs.
        if (cur is { Busy: true } || CardBusy) return;   // tender charge / pay / refund is in flight
        State.Value = null;
        _retry = null;
    }

    /// <summary>The “Готово” state — the cashier left the screen.</summary>
    public void FinishDone() => State.Value = null;

    // ── search ─────────────────────────────────────────────────────────

    private string LookupErrorOf(SchoolApiException e)
    {
        var t = T;
        if (e.Code == "invoice_not_found") return t.NotFound;
        if (e.Unavailable || e.Code == "school_section_disabled") return t.Unavailable;
        return t.LookupError;
    }

    public async Task SearchAsync(string text)
    {
        var ui = State.Value;
        if (ui is null || ui.Searching) return;             // no double request while a search is running
        var q = text.Trim();
        if (q.Length == 0) return;
        var seq = ++_searchSeq;
        // The old family list is cleared before the request, so results of the previous query are
        // never shown under the new text.
        Set(u => u with { Searched = q, Searching = true, LookupError = null, Families = Array.Empty<SchoolContactFamily>(), FamiliesTotal = 0 });
        var t = T;
        try
        {
            var client = Client;
            var r = await PosSchoolWire.SearchAsync(q, client.Deps(ui.LocationId, ui.NumberOnly),
                _session.Life);
            // A search started later, or a closed overlay, makes this response stale. Writing it
            // would overwrite newer results.
            if (seq != _searchSeq || State.Value == null) return;           // newer request / closed — we don’t put over it.
            // the server denied the search by name/phone → switch to number-only:
            var numberOnly = ui.NumberOnly || r.NameSearchDenied;
            if (r.Account is { } hit)
                Set(u => u with { NumberOnly = numberOnly, Account = hit, Searching = false, Error = null });
            else if (r.Families.Count == 1)
            {
                // One family by name/phone — take it straight away with the account lookup.
                Set(u => u with { NumberOnly = numberOnly, Account = null });
                // Searching stays true through this await, and LookupAccountAsync clears it on
                // every path.
                await LookupAccountAsync(r.Families[0].AccountId);
            }
            else if (r.Families.Count > 1)
                Set(u => u with { NumberOnly = numberOnly, Account = null, Families = r.Families,
                    FamiliesTotal = r.FamiliesTotal, Searching = false });
            else
            {
                // A denied name search asks for a number. In number-only mode "not found" refers
                // to the number. Otherwise nothing matched by any key.
                var msg = r.NameSearchDenied ? t.SearchNumberOnly
                    : numberOnly ? t.NotFound
                    : t.NotFoundAny;
                Set(u => u with { NumberOnly = numberOnly, Account = null, LookupError = msg, Searching = false });
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The overlay-closed check is not needed here, because Set ignores a closed overlay.
            if (seq != _searchSeq) return;
            _session.Log.Warn("school-pay", "поиск семьи", e);
            var ae = SchoolApiException.From(e);
            var msg = ae.Unavailable || ae.Code == "school_section_disabled" ? t.Unavailable : t.LookupError;
            Set(u => u with { Account = null, LookupError = msg, Searching = false });
        }
    }

    /// <summary>Tap a found family — look up the family’s account (by its id)
    /// with the balance and the invoice statuses.</summary>
    public async Task OpenFamilyAsync(string accountId)
    {
        var ui = State.Value;
        if (ui is null || ui.Searching) return;
        Set(u => u with { Searching = true, LookupError = null });      // the loader goes into the head — we stay here
        await LookupAccountAsync(accountId);
    }

    private async Task LookupAccountAsync(string accountId)
    {
        var ui = State.Value;
        if (ui is null) return;
        try
        {
            var found = await Client.LookupAsync(
                ui.LocationId, number: null, accountId: accountId, cancellationToken: _session.Life);
            if (found.Count == 0)
            {
                Set(u => u with { Account = null, LookupError = T.NotFound, Searching = false });
                return;
            }
            Set(u => u with { Account = found[0], Searching = false, Error = null });   // the automatic choice — and the loading off in a shot
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("school-pay", "семья по id", e);
            var msg = LookupErrorOf(SchoolApiException.From(e));
            Set(u => u with { Account = null, LookupError = msg, Searching = false });
        }
    }

    /// <summary>A different family/client — back to search.</summary>
    public void OtherFamily()
    {
        if (State.Value is { Busy: true }) return;
        _retry = null;
        // The charged-retry flag goes together with the retry context, so changing the family
        // cannot retry into the new one.
        Set(u => u with { Account = null, Error = null, ChargedRetry = false });
    }

    // ── the human error ────────────────────────────────────────────────

    /// <summary>The §INT-13 / §INT-14 <c>error</c> code → a readable message, so the cashier
    /// learns about the refundable amount instead of a bare code.</summary>
    public string ErrorText(string code, string currency, long? refundableMinor = null)
    {
        var t = T;
        return code switch
        {
            "invoice_not_found" => t.ErrInvoiceNotFound,
            "account_not_found" => t.ErrAccountNotFound,
            "scope_denied" => t.ErrScope,
            "payment_not_refundable" => t.ErrNotRefundable,
            "refund_exceeds_payment" => PosSchoolPayTexts.Fill(t.RefundExceeds,
                "amount", Money(refundableMinor ?? 0, currency)),
            "school_section_disabled" => t.Unavailable,
            "split_invalid" => t.SplitInvalid,
            _ => PosSchoolPayTexts.Fill(t.ErrGeneric, "code", code),
        };
    }

    public static string Money(long minor, string currency) =>
        Garvora.Orders.Logic.OrderDisplay.FormatPrice(PosSchoolPay.Major(minor), currency);

    // ── the desk/shift ────────────────────────────────────────────────

    /// <summary>An open shift of the point of sale — the same key PosOrderController.PayAsync and the cashdrawer §4.7.4
    /// want.</summary>
    private async Task<string?> ShiftAsync(string loc)
    {
        if (!_session.CloudReachable())
        {
            Set(u => u with { Error = Strings.PosAppStrings.PosOfflineBadge });   // online only
            return null;
        }
        CashShiftRecord? shift;
        try { shift = await _session.Controller.CurrentShiftAsync(loc, _session.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        { _session.Log.Warn("school-pay", "смена для оплаты обучения", e); shift = null; }
        if (shift is not { IsOpen: true })
        {
            Set(u => u with { Error = Strings.PosAppStrings.StoredValueShiftRequired });
            return null;
        }
        // The open shift is applied to the shift model before its id is used, so the same shift
        // carries the booking.
        _shift.Apply(shift);
        return shift.Id;
    }

    /// <summary>The same locale of both outgoing receipts (the fiscal line and the desktop
    /// payment document) — the per-location one when set, otherwise the point of sale’s one: one
    /// locale of the payment, not two.</summary>
    private PosSchoolPayTexts ReceiptTexts()
    {
        var lang = Location?.Language;
        // An empty location language counts as unset and falls back to the session locale.
        return PosSchoolPayTexts.ForLocale(lang is { Length: > 0 } ? lang : _session.Locale);
    }

    // ── the payment ────────────────────────────────────────────────────

    /// <summary>Pay invoice/balance/split: a positive card part is the §4.7.1 tender charge at
    /// the lane first, the rest
    /// the §INT-13.REVIEW.SCHOOL.PAY-POS.RESULT invoice movement.</summary>
    public async Task PayAsync(SchoolPosDraft draft)
    {
        var ui = State.Value;
        if (ui is null || ui.Busy || _card.Flow.Busy) return;
        // A tender and amount that Split rejects do nothing, and no error is shown.
        if (PosSchoolPay.Split(draft.Tender, draft.AmountMinor) is not { } split) return;
        Set(u => u with { Error = null, ChargedRetry = false });
        var shiftId = await ShiftAsync(ui.LocationId);
        if (shiftId == null) return;
        // One op id per payment: the amount/tender changed → a new payment, not a dedup reply.
        var fp = PosSchoolPay.Fingerprint(draft);
        // The op id is kept while the fingerprint is unchanged. A repeated tap or a retry of the
        // same draft is then sent under the same id, and a changed amount or tender gets a fresh
        // id. It is cleared only after a booked payment.
        if (_payOp?.Fp != fp)
            _payOp = (fp, PosSchoolPay.NewOpId(PosSchoolPay.Sign(draft.Invoice, draft.AmountMinor)));
        var opId = _payOp!.Value.OpId;

        if (split.CardMinor > 0)
        {
            var req = _card.StandaloneRequest(ui.LocationId, PosSchoolPay.Major(split.CardMinor), ui.Currency);
            if (req != null)
            {
                _cardCtx = new PayCtx(ui.LocationId, shiftId, draft, opId, null);
                // _cardCtx has to be in place before Charge starts, because ApprovedAsync and
                // Cancelled take the context from this field. When Charge returns false it is
                // cleared again, so CardBusy goes false and the overlay can close.
                if (!_card.Charge(req, this)) _cardCtx = null;   // the charge did not start — no tender, no payment
                return;
            }
        }
        await RunPayAsync(new PayCtx(ui.LocationId, shiftId, draft, opId, null));
    }

    /// <summary>“Повторить” of the §4.7.3 state: the confirmed card tender is kept;
    /// the same payment is booked again with the same op id.</summary>
    public Task RetryChargedAsync() => _retry is { } c && State.Value is { Busy: false }
        ? RunPayAsync(c)
        : Task.CompletedTask;

    private async Task<bool> RunPayAsync(PayCtx c)
    {
        // The retry context is cleared on entry so a retry already running cannot be started
        // again. The failure paths put it back only for card payments.
        _retry = null;
        Set(u => u with { Busy = true, Error = null, ChargedRetry = false });
        var t = T;
        try
        {
            var texts = ReceiptTexts();
            // The sign is read back from the op id first, so a retry names the receipt line
            // exactly as the first attempt did, even if the draft's invoice state has changed
            // since. The draft is used only when the op id carries no sign.
            var sign = PosSchoolPay.SignOfOpId(c.OpId) ?? PosSchoolPay.Sign(c.Draft.Invoice, c.Draft.AmountMinor);
            var line = PosSchoolPay.LineName(texts.ReceiptLessons, texts.ReceiptAdvance,
                sign, c.Draft.Invoice?.Number);
            // §4.7.4 fiscal caps of the location.
            var ctl = _session.Controller;
            var caps = await ctl.SchoolFiscalCapsAsync(c.LocationId, _session.Life);
            var deps = ctl.SchoolRunDeps(Client, c.LocationId, c.ShiftId, c.Draft.AccountId, caps, _shift.Apply);
            var run = await ctl.SchoolPayAsync(deps, c.Draft, c.OpId, line,
                _op.BuildAudit(null), c.Terminal, _session.Life);
            if (!run.Ok)
            {
                // §4.7.1 RESULT.failed_but_charged — the card was charged but the payment was not booked: offer a retry.
                var msg = ErrorText(run.Error ?? "", State.Value?.Currency ?? "");
                // A retry is kept only when terminal data is present, meaning the card was already
                // charged. A failed cash payment only shows the error and has no charged-retry
                // state.
                if (c.Terminal != null) { _retry = c; Set(u => u with { Busy = false, Error = msg, ChargedRetry = true }); }
                else Set(u => u with { Busy = false, Error = msg });
                return false;
            }
            _payOp = null;           // the payment is booked — the next payment gets a new id
            var fz = run.Fiscal;
            // the fiscal receipt failed — the payment is shown as done with a warning.
            var warn = fz is { Ok: false, Skipped: false };
            if (warn) _session.Log.Warn("school-pay", "чек оплаты обучения не пробит: " + fz!.Error);
            Finish(new SchoolPayDone("payment", c.Draft.AmountMinor, c.Draft.AccountLabel,
                c.Draft.Invoice?.Number, run.Queued, warn, false, run.MovementFailed));
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("school-pay", "оплата обучения", e);
            // On an exception the outcome is unknown. A charged card payment stays retryable under
            // the same op id.
            if (c.Terminal != null) _retry = c;
            Set(u => u with { Busy = false,
                Error = PosSchoolPayTexts.Fill(t.ErrGeneric, "code", "failed"), ChargedRetry = c.Terminal != null });
            return false;
        }
    }

    // ── the return ─────────────────────────────────────────────────────

    /// <summary>§INT-13.REVIEW.SCHOOL.REFUND (without the §4.7.1 card flow of the return): the shift of the point of sale, the fiscal return → the
    /// refund movement; idempotency — the operation id.</summary>
    public async Task RefundAsync(SchoolPosRefundDraft draft, string reason)
    {
        var ui = State.Value;
        if (ui is null || ui.Busy) return;
        Set(u => u with { Error = null });
        var shiftId = await ShiftAsync(ui.LocationId);
        if (shiftId == null) return;
        // The refund id stays the same while payment entry, amount and method are unchanged. A
        // repeated refund of the same draft is then sent under the same id.
        var fp = $"{draft.Payment.EntryId}|{draft.AmountMinor}|{draft.Method}";
        if (_refundOp?.Fp != fp)
            _refundOp = (fp, PosSchoolPay.NewRefundOpId());
        var opId = _refundOp!.Value.OpId;
        // Busy is set only after a shift is found. A missing shift leaves the form editable and
        // shows the error from ShiftAsync.
        Set(u => u with { Busy = true });
        try
        {
            var texts = ReceiptTexts();
            var line = PosSchoolPay.LineName(texts.ReceiptLessons, texts.ReceiptAdvance,
                PosSchoolPay.SignOfOpId(draft.Payment.OrderId) ?? "advance");
            var ctl = _session.Controller;
            var caps = await ctl.SchoolFiscalCapsAsync(ui.LocationId, _session.Life);
            var deps = ctl.SchoolRunDeps(Client, ui.LocationId, shiftId, draft.AccountId,
                caps, _shift.Apply);
            var reasonText = reason.Trim();
            var run = await ctl.SchoolRefundAsync(deps, draft, opId, line,
                reasonText.Length > 200 ? reasonText[..200] : reasonText, _op.BuildAudit(null), _session.Life);
            if (!run.Ok)
            {
                var msg = ErrorText(run.Error ?? "", ui.Currency, run.RefundableMinor);
                Set(u => u with { Busy = false, Error = msg });
                return;
            }
            _refundOp = null;        // the return is completed — the next return gets a new id
            var warn = run.Fiscal is { Ok: false, Skipped: false };
            // The risk record is written only for a refund that completed, after the refund id has
            // been cleared.
            ctl.RecordRisk("refund", ui.LocationId,
                PosSchoolPay.Major(draft.AmountMinor), draft.AccountLabel, receiptId: run.Receipt?.Id);
            Finish(new SchoolPayDone("refund", draft.AmountMinor, draft.AccountLabel, null,
                run.Queued, warn, run.FiscalUnsupported, run.MovementFailed, run.RegistryMissing));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("school-pay", "возврат оплаты обучения", e);
            Set(u => u with { Busy = false,
                Error = PosSchoolPayTexts.Fill(T.ErrGeneric, "code", "failed") });
        }
    }

    /// <summary>The end of the operation: the overlay is closed with a flash in the header; with a warning it stays in the step “Готово”.</summary>
    private void Finish(SchoolPayDone done)
    {
        var cur = State.Value;
        if (cur == null) return;
        // With a warning, the done step stays on screen until FinishDone, so the cashier sees it.
        // Without one, the flash replaces the overlay.
        if (done.Warn) { Set(u => u with { Busy = false, Error = null, Done = done }); return; }
        _session.ShowFlash(DoneLine(done, cur.Currency));
        State.Value = null;
    }

    /// <summary>The flash/the hint line in the UI locale.</summary>
    public string DoneLine(SchoolPayDone d, string currency)
    {
        var t = T;
        var head = d.Kind == "payment" ? t.DonePaid : t.DoneRefunded;
        var thing = d.InvoiceNumber is { } n
            ? PosSchoolPayTexts.Fill(t.DoneInvoice, "number", n)
            : t.DoneAdvance;
        return $"{head}: {Money(d.AmountMinor, currency)} · {PosSchoolPayTexts.Fill(t.Family, "label", d.AccountLabel)} · {thing}"
            + (d.Queued ? " · " + t.DoneQueued : "");
    }

    /// <summary>The end of the §4.7.1 two-step: the tender has been confirmed — we continue the payment with the terminal data.</summary>
    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        var c = _cardCtx;
        // The context is taken and cleared before booking, so a second approve callback gets false
        // and cannot book the payment twice.
        _cardCtx = null;                 // a second approve finds no context
        return c != null ? RunPayAsync(c with { Terminal = payment.ToJson() }) : Task.FromResult(false);
    }

    /// <summary>The cancellation of the card tender: there is no movement.</summary>
    public void Cancelled() => _cardCtx = null;

    /// <param name="OpId">The operation id; the same payment is booked by the same id.</param>
    private sealed record PayCtx(string LocationId, string ShiftId, SchoolPosDraft Draft, string OpId,
        JsonObject? Terminal);
}
