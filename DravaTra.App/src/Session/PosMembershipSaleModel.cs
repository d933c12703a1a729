using System;
using System.Threading.Tasks;
using Garvora.Core.Support;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.Membership;

namespace DravaTra.App.Session;

/// <summary>Abonement sale card-first flow: net-0 shift guard → plan picker → optional manager approval (discount) → charge card (no charge → instant) → issue + shift. The deferred charge follows the terminal solely for a nonzero card share — a manager-supplied own price (cash-equal / tariff-low) may leave NOTHING for the terminal (decline-free): then it is a pure cash sale. Mirrors PosGcSaleModel/PosSubscriptionFlow.</summary>
public sealed class PosMembershipSaleModel : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosShiftModel _shift;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;
    private readonly SaleOperationKey _saleKey = new();
    private Ctx? _cardCtx;

    public PosMembershipSaleModel(PosSession session, PosShiftModel shift, PosCardModel card, PosOperatorModel op)
    {
        _session = session;
        _shift = shift;
        _card = card;
        _op = op;
    }

    public PosMembershipSaleTexts T => PosMembershipSaleTexts.ForLocale(_session.Locale);
    public bool Busy { get; private set; }
    /// <summary>Asked when the issue failed after the terminal charged — true retries the issue, false stops.</summary>
    public Func<Task<bool>>? AskRetry { get; set; }

    /// <summary>Raised once the ABONEMENT is sold: (code, last4, planName, priceMinor, customer|null, expiresDate|null) for the success screen + printed slip details (identical to the subscription slip).</summary>
    public event Action<MembershipSaleDone>? Done;

    /// <summary>Location, open shift and currency for the sale — null when offline or no shift is open.</summary>
    public async Task<(string Loc, string ShiftId, string Currency)?> PrepareAsync()
    {
        // Offline → the sale needs the cloud.
        if (!_session.CloudReachable())
        {
            _session.ShowFlash(PosAppStrings.PosOfflineBadge);
            return null;
        }
        var loc = _session.CurrentLocation?.Id;
        if (loc is null) { _session.ShowFlash(PosAppStrings.StoredValueShiftRequired); return null; }
        CashShiftRecord? shift;
        try { shift = await _session.Controller.CurrentShiftAsync(loc, _session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _session.Log.Warn("membership", "смена для продажи абонемента", ex); shift = null; }
        if (shift is null || !shift.IsOpen)
        {
            _session.ShowFlash(PosAppStrings.StoredValueShiftRequired);
            return null;
        }
        _shift.Apply(shift);
        return (loc, shift.Id, _session.CurrencyOf(loc));
    }

    public void Reset() => _saleKey.Clear();

    public Task<System.Collections.Generic.IReadOnlyList<MembershipPlan>> LoadPlansAsync(string locationId)
        => _session.Controller.LoadMembershipPlansAsync(locationId, _session.Life);

    /// <summary>Sell the chosen plan; returns false to keep the sale open. Card-bearing abonement charges through the TERMINAL (ADR-025) — full (decline-free) when a manager-supplied own price consumed the whole payment, else the printable split (card THEN cash, ADR-026); the issue then follows the terminal answer in ApprovedAsync so no abonement outlives a declined charge. Pure cash per the picker's Tender or when the operator switched the share to cash (skip-the-reader → Declared, no slip coupling).</summary>
    public async Task<bool> SellAsync(string locationId, string shiftId, MembershipSaleDraft draft)
    {
        // A false return keeps the sale open; a sale already running here or on the card flow
        // refuses a second one.
        if (Busy || _card.Flow.Busy) return false;
        var split = PosMembershipSale.Split(draft.Tender, draft.PriceMinor);
        // A null split is a tender and price pair the sale refuses.
        if (split is null) return false; // refused-matrix backstop (picker never offers it)
        ReceiptApproval? approval = null;
        // Discount is measured from the plan price to the draft price. Approval is asked only when
        // it is above zero and the operator's permissions require it; a refused approval keeps the
        // sale open.
        var pct = PosMembershipSale.DiscountPercent(draft.PlanPriceMinor, draft.PriceMinor);
        if (pct > 0 && _session.Operator.Value.Permissions is { } p
            && PosPermissions.DiscountNeedsApproval(p, pct))
        {
            approval = await _op.RequestApprovalAsync(ApprovalKind.Discount, draft.PlanName + ": −" + PosMembershipSale.PercentLabel(pct) + "%", new(DiscountPct: RemoteApprovalFingerprint.ApprovalPct(pct, 0))); // fingerprint percent-scale parity (os1777953068130076170)
            if (approval is null) return false;
        }
        var cur = _session.CurrencyOf(locationId);
        if (split.CardMinor > 0)
        {
            var req = _card.StandaloneRequest(locationId, PosMembershipSale.Major(split.CardMinor), cur);
            // With no standalone request available, the card share falls through to the direct
            // path below with no terminal payment.
            if (req is not null)
            {
                // The context must be stored before Charge, because ApprovedAsync reads it when
                // the terminal answers. If Charge refuses, the context and Busy are rolled back.
                _cardCtx = new Ctx(locationId, shiftId, draft, approval);
                Busy = true;
                if (_card.Charge(req, this)) return true;
                _cardCtx = null;
                Busy = false;
                return false;
            }
        }
        // Here nothing went to the terminal, so an issue failure only flashes and never offers a
        // retry.
        await RunAsync(locationId, shiftId, draft, approval, null);
        return true;
    }

    private async Task<bool> RunAsync(string loc, string shiftId, MembershipSaleDraft draft, ReceiptApproval? approval, System.Text.Json.Nodes.JsonObject? terminal)
    {
        Busy = true;
        var t = T;
        try
        {
            // The key comes from the draft fingerprint and is reused on every retry, so a repeated
            // issue of the same draft carries the same key.
            var key = _saleKey.KeyFor("mbsale", PosMembershipSale.Fingerprint(draft));
            IssuedMembership issued = null!;
            var landed = false;
            while (true)
            {
                try { issued = await _session.Controller.IssueMembershipAsync(loc, draft, key, _session.Life); landed = true; break; }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _session.Log.Error("membership", "выпуск абонемента", ex);
                    // Without a terminal charge there is nothing to reconcile, so the first
                    // failure ends the sale.
                    if (terminal is null) { _session.ShowFlash(t.IssueError); return false; }
                    // Terminal already charged but the issue didn't land — the operator may retry
                    // (same key dedupes) or stop.
                    if (AskRetry is null || !await AskRetry()) break;
                }
            }
            // This is reached only after the terminal charged and the operator stopped retrying,
            // or no AskRetry handler is set.
            if (!landed)
            {
                _session.ShowFlash(t.IssueErrorCharged);
                return false;
            }
            var name = PosMembershipSale.LineName(t.ReceiptLine, draft.PlanName);
            var result = await _session.Controller.RecordMembershipSaleAsync(loc, shiftId, draft, issued, name, _op.BuildAudit(approval), terminal, _session.Life);
            // The key is cleared only once the sale is recorded, so a retry after a failed record
            // gets the same membership back and the next sale gets a new key.
            _saleKey.Clear();
            _shift.Apply(result.Shift);
            // Expiry is cut to its first 10 characters; a shorter value or null passes through
            // unchanged.
            Done?.Invoke(new MembershipSaleDone(issued.Code, issued.Last4, draft.PlanName, draft.PriceMinor, draft.CustomerName, issued.ExpiresAt is { Length: >= 10 } exp ? exp[..10] : issued.ExpiresAt));
            _session.ShowFlash(t.IssuedToast);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("membership", "продажа абонемента", ex);
            _session.ShowFlash(PosAppStrings.StoredValueGcSaleError);
            return false;
        }
        finally { Busy = false; }
    }

    /// <summary>The terminal approved the card share → issue the abonement + record the sale with the terminal ctx.</summary>
    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        // The context is taken and cleared before issuing, so a repeated approval finds null and
        // cannot issue twice.
        var c = _cardCtx; _cardCtx = null;
        return c is null ? Task.FromResult(false) : RunAsync(c.LocationId, c.ShiftId, c.Draft, c.Approval, payment.ToJson());
    }

    public void Cancelled() { _cardCtx = null; Busy = false; }

    private sealed record Ctx(string LocationId, string ShiftId, MembershipSaleDraft Draft, ReceiptApproval? Approval);
}
