/*
 * Holds the post-payment tip offer for one settled order as observable UI state, and records the
 * tip either directly or through a card terminal charge. Offer, OpenSheet, CloseSheet and Dismiss
 * drive the sheet. ConfirmAsync records cash tips at once. For a card tip with a terminal, it
 * first runs a check call, then starts a charge and keeps the target and amount in _cardCtx. The
 * card model then calls ApprovedAsync or Cancelled on this owner, and both consume that context.
 * While Busy is set, a second confirm is ignored, and Clear, CloseSheet and Dismiss do nothing.
 */
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Post-payment tip state on the totals screen.</summary>
public sealed record TipAfterUiState(TipAfterTarget? Target = null, bool Open = false, bool Busy = false);

/// <summary>The optional post-payment tip on receipt/check totals screens: a
/// separate, explicit payment in cash or on the card terminal. Dismissing it
/// leaves the settled payment complete.</summary>
public sealed class PosTipAfter(PosSession session, PosCardModel card) : ICardChargeOwner
{
    private readonly PosSession _session = session;
    private readonly PosCardModel _card = card;
    /// <summary>
    /// The pending card tip between starting the charge and the owner callback. It is cleared on a
    /// refused start, on approval and on cancellation.
    /// </summary>
    private (TipAfterTarget T, double Amount)? _cardCtx;

    public StateCell<TipAfterUiState> State { get; } = new(new TipAfterUiState());

    public void Offer(TipAfterTarget target) => State.Value = new TipAfterUiState(target);
    public void Clear() { if (!State.Value.Busy) State.Value = new TipAfterUiState(); }
    public void OpenSheet() { if (State.Value.Target is not null) State.Value = State.Value with { Open = true }; }
    public void CloseSheet() { if (!State.Value.Busy) State.Value = State.Value with { Open = false }; }
    public void Dismiss() { if (!State.Value.Busy) State.Value = new TipAfterUiState(); }

    /// <summary>% → minor-unit amount off the subtotal.</summary>
    public static double Preset(TipAfterTarget t, int percent) => TipAfterPayment.TipFromPercent(t.Subtotal, percent);

    /// <summary>Confirm the post-payment tip. A card tip with a terminal
    /// attached goes through the card charge; otherwise it is settled at once.</summary>
    public async Task ConfirmAsync(double amount, string method)
    {
        TipAfterUiState st = State.Value;
        TipAfterTarget? t = st.Target;
        // A missing target, an in-flight save, or an amount of zero or less returns with no state
        // change.
        if (t is null || st.Busy || amount <= 0)
        {
            return;
        }
        SetBusy(true);
        try
        {
            // A "card" tip with no attached terminal falls through to the direct recording below,
            // still with method "card".
            if (method == "card" && _card.Terminal.Value is { } tip)
            {
                // Check that the tip can be accepted before charging the card.
                if (await _session.Controller.TipAfterPaymentAsync(t.LocationId, t.OrderId, amount, method, t.ShiftId, "tip_check", null, false, _session.Life) is TipAfterPlan.Rejected squeeze)
                {
                    // The check passes a fixed op id and false where the recording calls pass
                    // true. Only a Rejected result stops the charge.
                    Failed(null, squeeze.Reason);
                    return;
                }
                // Order numbers of zero or less are sent as null. The amount goes in minor units,
                // so 4.75 becomes 475. The reader's own tip prompt is turned off.
                CardChargeRequest request = new(t.LocationId, t.OrderId, t.OrderNumber <= 0 ? null : t.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero),
                    t.Currency.ToUpperInvariant(),
                    PosCardModel.Label(tip),
                    tip.Vendor ?? PosCardModel.Label(tip),
                    "",
                    ReaderTipRequest.Off);
                // This must be set before Charge, because the approval callback reads it.
                _cardCtx = (t, amount);
                // A false result means no charge was started, so the context is dropped and the
                // sheet stays open.
                if (!_card.Charge(request, this))
                {
                    _cardCtx = null;
                    return;
                }
                // Only the sheet closes; Target is kept so that Cancelled can reopen it.
                State.Value = State.Value with { Open = false };
                return;
            }
            // The op id is "tip_" followed by the Unix time in milliseconds and four hex
            // characters of a new GUID.
            string opId = "tip_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture) + Guid.NewGuid().ToString("N")[..4];
            TipAfterPlan plan = await _session.Controller.TipAfterPaymentAsync(t.LocationId, t.OrderId, amount,
                    method, t.ShiftId, opId, null, true, _session.Life);
            if (plan is TipAfterPlan.Ok ok)
            {
                Applied(t, ok.Amount);
            }
            else if (plan is TipAfterPlan.Rejected rejected)
            {
                Failed(null, rejected.Reason);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Failed(e, null);
        }
        finally
        {
            SetBusy(false);
        }
    }

    public async Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        // If no charge is pending, or the context was already consumed, the approval is not
        // applied.
        if (_cardCtx is not (var t, var baseAmount))
        {
            return false;
        }
        // Clearing before any await means a repeated approval for the same charge returns false.
        _cardCtx = null;
        // Any tip added on the reader is included: a base of 5.00 with a reader tip of 150 minor
        // gives 6.50.
        double amount = Math.Round(baseAmount + readerTip.Minor / 100.0, 2, MidpointRounding.AwayFromZero);
        SetBusy(true);
        try
        {
            if (await _session.Controller.TipAfterPaymentAsync(t.LocationId, t.OrderId, amount,
                    "card", t.ShiftId, TipAfterPayment.CardId(opId), payment.ToJson(), true, _session.Life) is TipAfterPlan.Rejected rejected)
            {
                Failed(null, rejected.Reason);
                return false;
            }
            Applied(t, amount);
            if (readerTip.Unknown)
            {
                _session.Controller.RecordRisk("reader_tip_unrecorded", request.LocationId,
                    0, $"unknown · opId={opId}", request.OrderId, request.OrderNumber);
                _session.ShowFlash(CardChargeTexts.ReaderTipUnrecorded(_session.Text));
            }
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Failed(e, null);
            return false;
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Drops the pending charge and reopens the sheet for the same target so the tip can be
    /// retried.
    /// </summary>
    public void Cancelled()
    {
        _cardCtx = null;
        if (State.Value.Target is not null)
        {
            State.Value = State.Value with { Open = true };
        }
    }

    private void Applied(TipAfterTarget t, double amount)
    {
        TipAfterUiState state = State.Value;
        // Added only accumulates while the shown target is the same order. For example, 2.00
        // already added plus 1.50 gives 3.50.
        TipAfterTarget? target = state.Target?.OrderId == t.OrderId
            ? state.Target with { Added = Math.Round(state.Target.Added + amount, 2, MidpointRounding.AwayFromZero) }
            : state.Target;
        State.Value = state with { Target = target, Open = false };
        _session.ShowFlash($"{PosAppStrings.TipAfterDone}: {OrderDisplay.FormatPrice(amount, t.Currency)}");
    }

    private void Failed(Exception? e, string? reason)
    {
        if (e is not null)
        {
            _session.Log.Error("tip-after", "чаевые после оплаты", e);
        }
        // A null reason, as sent for exceptions, shows the save error. "other_shift" shows its own
        // text, and any other reason shows the not-paid text.
        _session.ShowFlash(reason switch
        {
            "other_shift" => PosAppStrings.TipAfterOtherShift,
            null => PosAppStrings.PosSaveError,
            _ => PosAppStrings.TipAfterNotPaid
        });
    }

    /// <summary>
    /// Copies the current state, so Target and Open are kept.
    /// </summary>
    private void SetBusy(bool busy) => State.Value = State.Value with { Busy = busy };
}
