using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using DravaTra.App;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Out-of-order debt repayment and gift-card sale: the customer pays without any order,
/// into the open shift. Each workflow is one <see cref="StateCell{T}"/>; the card path reuses the
/// terminal rail through <see cref="ICardChargeOwner"/>.</summary>
public sealed class PosStandaloneSale : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosShiftModel _shift;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;

    /// <summary>What a card approval resumes: which sale the in-flight charge belongs to.</summary>
    private abstract record CardCtx(string LocationId, string ShiftId);
    private sealed record RepayCtx(string LocationId, string ShiftId, DebtGuest Guest,
        double Amount, string OpId) : CardCtx(LocationId, ShiftId);
    private sealed record GcCtx(string LocationId, string ShiftId, double Amount, string? Email,
        string SaleKey) : CardCtx(LocationId, ShiftId);
    private CardCtx? _cardCtx;

    /// <summary>The session the sales run in (the gift-card view prints its voucher through it).</summary>
    public PosSession Session => _session;
    public StateCell<DebtRepayUi?> DebtRepay { get; } = new();
    public StateCell<GiftCardSaleUi?> GiftCardSale { get; } = new();
    /// <summary>The gift-card sale's key, cleared when a sale opens, settles or is dismissed, and
    /// held across the retries of one sale.</summary>
    private readonly SaleOperationKey _gcSaleKey = new();

    /// <summary>The full debt ledger, adopted from the load and from every repayment result,
    /// so a second repayment settles against the just-written rows instead of a stale read.</summary>
    private IReadOnlyList<DebtRecord> _ledger = Array.Empty<DebtRecord>();

    /// <summary>Pinned at load and held across every retry of the repayment.</summary>
    private string _repayOpId = "";

    public PosStandaloneSale(PosSession session, PosShiftModel shift, PosCardModel card,
        PosOperatorModel op)
    {
        _session = session;
        _shift = shift;
        _card = card;
        _op = op;
    }

    /// <summary>A charge belonging to one of this register's own modals is in flight: the
    /// collection loop leaves another tender's approval alone.</summary>
    public bool CardBusy => _card.Flow.Busy && _cardCtx is not null;

    /// <summary>The open shift, refreshed from the backend — while the cloud is unreachable
    /// the operation is refused.</summary>
    private async Task<(string loc, string shiftId)?> ShiftAsync()
    {
        if (!_session.CloudReachable())
        {
            _session.ShowFlash(PosAppStrings.PosOfflineBadge);
            return null;
        }
        var loc = _session.CurrentLocation?.Id;
        if (loc is null) { _session.ShowFlash(PosAppStrings.StoredValueShiftRequired); return null; }
        CashShiftRecord? shift;
        // Any failure to read the shift, other than cancellation, is treated the same as no open
        // shift.
        try { shift = await _session.Controller.CurrentShiftAsync(loc, _session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("stored-value", "смена для операции без заказа", ex);
            shift = null;
        }
        if (shift is null || !shift.IsOpen)
        {
            _session.ShowFlash(PosAppStrings.StoredValueShiftRequired);
            return null;
        }
        _shift.Apply(shift);
        return (loc, shift.Id);
    }

    private static string NewOpId() =>
        $"{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture)}{Guid.NewGuid().ToString("N")[..6]}";

    // ── debt repayment ────────────────────────────────────────────

    /// <summary>Opens the modal after resolving the shift: the debt ledger and the guest directory
    /// are loaded, and the debtors with an open balance are listed.</summary>
    public async Task OpenDebtRepayAsync()
    {
        if (DebtRepay.Value is not null) return;
        var r = await ShiftAsync();   // resolved up front.
        if (r is null) return;
        // One operation id is pinned per open modal and reused by every retry and by the card
        // path, so a repeated repayment after a failure carries the same id.
        _repayOpId = NewOpId();
        var currency = _session.CurrencyOf(r.Value.loc);
        // Loading from the first frame.
        DebtRepay.Value = new DebtRepayUi(r.Value.loc, currency, true, null, false, null);
        IReadOnlyList<DebtRecord> records;
        try
        {
            records = await _session.Controller.LoadDebtLedgerAsync(r.Value.loc, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("stored-value", "тетрадь долгов", ex);
            DebtRepay.Value = new DebtRepayUi(r.Value.loc, currency, false, null, false,
                PosAppStrings.StoredValueDebtError);
            return;
        }
        // The ledger is adopted before the directory loads, so a failed directory load still
        // leaves the balance check working on fresh rows.
        _ledger = records;
        IReadOnlyList<DirectoryGuest> directory;
        try { directory = await _session.Controller.LoadGuestDirectoryAsync(_session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("stored-value", "справочник гостей", ex);
            // A failed directory load is not fatal; the modal opens with the debtors matched
            // against an empty directory.
            directory = Array.Empty<DirectoryGuest>();
        }
        var debtors = Debts.DirectoryMatches(directory, Debts.Balances(records), "")
            .Where(d => d.Balance > 0).ToList();
        // The modal is re-read after the awaits, and only patched if it is still open.
        var current = DebtRepay.Value;
        if (current is not null) DebtRepay.Value = current with { Loading = false, Debtors = debtors };
    }

    /// <summary>Closes the modal, unless a repayment or its card charge is in flight.</summary>
    public void DismissDebtRepay()
    {
        var current = DebtRepay.Value;
        if (current is { Busy: true }
            || (_card.Flow.Busy && _cardCtx is RepayCtx)) return;
        DebtRepay.Value = null;
    }

    /// <summary>The shared form + trail contract: a sum, checked against the open balance.</summary>
    public static string? RepayError(double amount, double balance) => Debts.RepayCheckOf(amount, balance) switch
    {
        RepayCheck.NoAmount => PosAppStrings.StoredValueDebtRepayAmountRequired,
        RepayCheck.TooMuch => PosAppStrings.StoredValueDebtRepayTooMuch,
        _ => null,
    };

    /// <summary>The repayment: shift → tab balance → method (card detours through the terminal).</summary>
    public async Task ConfirmDebtRepayAsync(DebtGuest guest, double amount, string method)
    {
        var ui = DebtRepay.Value;
        if (ui is null || ui.Busy) return;
        var r = await ShiftAsync();
        // Without an open shift the modal is closed instead of left showing a form that cannot be
        // submitted.
        if (r is null) { DebtRepay.Value = null; return; }
        // The balance comes from the adopted ledger, so a second repayment in the same session is
        // checked against the rows the first one wrote.
        var err = RepayError(amount, Debts.BalanceOf(_ledger, guest.Phone));
        if (err is not null) { DebtRepay.Value = ui with { Error = err }; return; }
        if (method == "card" && _card.StandaloneRequest(r.Value.loc, amount,
            _session.CurrencyOf(r.Value.loc)) is { } cardReq)
        {
            // Only one terminal charge runs at a time; a second confirm while the terminal is busy
            // is dropped without changing the modal.
            if (_card.Flow.Busy) return;   // single-flight; the activity indicator says why.
            // The context is set before Charge because the approval callback reads it; if the
            // terminal refuses the request, clearing it keeps CardBusy and the dismiss guards from
            // treating a dead charge as in flight.
            _cardCtx = new RepayCtx(r.Value.loc, r.Value.shiftId, guest, amount, _repayOpId);
            if (!_card.Charge(cardReq, this)) _cardCtx = null;
            return;
        }
        await RunRepayAsync(r.Value.loc, r.Value.shiftId, guest, amount, method, _repayOpId, terminal: null);
    }

    private async Task<bool> RunRepayAsync(string loc, string shiftId, DebtGuest guest, double amount,
        string method, string opId, JsonObject? terminal)
    {
        var busy = DebtRepay.Value;
        if (busy is not null) DebtRepay.Value = busy with { Busy = true, Error = null };
        try
        {
            var res = await _session.Controller.RepayDebtAsync(loc, shiftId, guest, amount, method,
                opId, PosAppStrings.StoredValueDebtRepayReceiptLine, _ledger, _op.BuildAudit(null),
                terminal, _session.Life);
            // The returned ledger replaces the cached one only when present; otherwise the earlier
            // rows stay.
            if (res.Ledger is not null) _ledger = res.Ledger;
            _shift.Apply(res.Shift);
            DebtRepay.Value = null;
            _session.ShowFlash(PosAppStrings.StoredValueDebtRepayDone + ": "
                + OrderDisplay.FormatPrice(amount, _session.CurrencyOf(loc)));
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("stored-value", "погашение долга", ex);
            // If the modal was closed while the call ran, the error goes to a flash instead of
            // being lost.
            var cur = DebtRepay.Value;
            if (cur is not null)
                DebtRepay.Value = cur with { Busy = false, Error = PosAppStrings.StoredValueDebtError };
            else
                _session.ShowFlash(PosAppStrings.StoredValueDebtError);
            return false;
        }
    }

    // ── gift-card sale ────────────────────────────────────────────

    /// <summary>Opens the modal after resolving the shift — a standalone sale sits under a real
    /// shift's totals like every other sale.</summary>
    public async Task OpenGiftCardSaleAsync()
    {
        if (GiftCardSale.Value is not null) return;
        var r = await ShiftAsync();
        if (r is null) return;
        // Clearing here means the first confirm of a freshly opened modal never reuses a key from
        // an earlier sale.
        _gcSaleKey.Clear();   // a new certificate is a new sale.
        GiftCardSale.Value = new GiftCardSaleUi(r.Value.loc, _session.CurrencyOf(r.Value.loc),
            false, null, null);
    }

    public void DismissGiftCardSale()
    {
        var current = GiftCardSale.Value;
        if (current is { Busy: true }
            || (_card.Flow.Busy && _cardCtx is GcCtx))
            return;
        GiftCardSale.Value = null;
        _gcSaleKey.Clear();   // a CLOSED modal's key is stale.
    }

    /// <summary>The sale's outcome (the issued code) is shown on the modal itself. The card path
    /// reuses the terminal rail through <see cref="ICardChargeOwner"/>.</summary>
    public async Task ConfirmGiftCardSaleAsync(double amount, string method, string? email)
    {
        var ui = GiftCardSale.Value;
        // After a certificate has been issued the modal only shows its code; confirming again is
        // ignored until it is reopened.
        if (ui is null || ui.Busy || ui.Issued is not null) return;
        // Written as a negation so that NaN is rejected along with zero and negative amounts.
        if (!(amount > 0))
        {
            GiftCardSale.Value = ui with { Error = PosAppStrings.StoredValueGcSaleAmountRequired };
            return;
        }
        var r = await ShiftAsync();
        if (r is null) { GiftCardSale.Value = null; return; }
        var currency = _session.CurrencyOf(r.Value.loc);
        // The key is built from the amount in minor units, the method and the email, so a retry of
        // the same sale reuses its key, while a change to any of them yields a different key.
        var saleKey = _gcSaleKey.KeyFor("gcsale", SaleOperationKey.GiftCardFingerprint(
            BillMoney.ToMinor(amount, currency), method, email));
        if (method == "card" && _card.StandaloneRequest(r.Value.loc, amount, currency) is { } cardReq)
        {
            if (_card.Flow.Busy) return;   // single-flight; the activity indicator says why.
            _cardCtx = new GcCtx(r.Value.loc, r.Value.shiftId, amount, email, saleKey);
            // The context is set before Charge because the approval callback reads it; a refused
            // request clears it again so the modal can still be dismissed.
            if (!_card.Charge(cardReq, this)) _cardCtx = null;
            return;
        }
        await RunGcSaleAsync(r.Value.loc, r.Value.shiftId, amount, method, email, saleKey, terminal: null);
    }

    private async Task<bool> RunGcSaleAsync(string loc, string shiftId, double amount, string method,
        string? email, string saleKey, JsonObject? terminal)
    {
        var busy = GiftCardSale.Value;
        if (busy is not null) GiftCardSale.Value = busy with { Busy = true, Error = null };
        try
        {
            var (gift, res) = await _session.Controller.SellGiftCardAsync(loc, shiftId, amount,
                method, email, _session.Locale, saleKey,
                PosAppStrings.StoredValueGcSaleReceiptLine, _op.BuildAudit(null), terminal,
                _session.Life);
            _shift.Apply(res.Shift);
            // Once the sale settles, the next certificate must not reuse this key, or it would
            // resolve to the sale already made.
            _gcSaleKey.Clear();   // the sale settled; the next certificate gets a fresh key.
            // A missing code falls back to the masked last four digits, and a dash when both are
            // absent.
            var code = gift.Code ?? (gift.Last4 is { } l4 ? $"••••{l4}" : "—");
            GiftCardSale.Value = new GiftCardSaleUi(loc, _session.CurrencyOf(loc), false, null,
                new IssuedGiftCardView(code, gift.Last4, amount, email is not null && gift.Emailed == true));
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("stored-value", "продажа сертификата", ex);
            var cur = GiftCardSale.Value;
            if (cur is not null)
                GiftCardSale.Value = cur with { Busy = false, Error = PosAppStrings.StoredValueGcSaleError };
            else
                _session.ShowFlash(PosAppStrings.StoredValueGcSaleError);
            return false;
        }
    }

    /// <summary>The terminal approved the in-flight charge for THIS register.</summary>
    public Task<bool> ApprovedAsync(CardChargeRequest request, string opId,
        CardTerminalPayment payment, ReaderTip readerTip)
    {
        var ctx = _cardCtx;
        // The context is taken and cleared before the sale runs, so a second approval or a late
        // cancel finds no context and resolves to false instead of settling the same sale twice.
        _cardCtx = null;
        return ctx switch
        {
            RepayCtx r => RunRepayAsync(r.LocationId, r.ShiftId, r.Guest, r.Amount, "card", r.OpId, payment.ToJson()),
            GcCtx g => RunGcSaleAsync(g.LocationId, g.ShiftId, g.Amount, "card", g.Email, g.SaleKey, payment.ToJson()),
            _ => Task.FromResult(false),
        };
    }

    /// <summary>The cashier cancelled the terminal prompt: release the ctx, leave the modal open.</summary>
    public void Cancelled() => _cardCtx = null;
}
