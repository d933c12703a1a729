/*
 * Records a tip added to an order that has already been paid, either straight through the
 * controller or as a separate charge on this location's card terminal. State holds the target
 * order (the chip), whether the choice sheet is open, and a Busy flag that blocks Clear,
 * CloseSheet, Dismiss and a second ConfirmAsync. For a card payment with a connected terminal,
 * ConfirmAsync first runs a server check that does not record anything. It then stores _cardCtx
 * and hands the request to the card model with this object as owner. ApprovedAsync and Cancelled
 * are the owner callbacks, and both consume _cardCtx. Every other method is recorded at once under
 * a fresh op id.
 */
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Money;

namespace DravaTra.App.Session;

/// <summary>Чаевые по уже оплаченному чеку: наличными — записью сразу, картой — через терминал этого места.</summary>
public sealed class PosTipAfter : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosCardModel _card;
    /// <summary>
    /// Target and base amount kept between starting a terminal charge and its approval or
    /// cancellation callback; null when no terminal charge is pending.
    /// </summary>
    private (TipAfterTarget Target, double Amount)? _cardCtx;

    /// <summary>
    /// Starts with no chip, the sheet closed and nothing in progress.
    /// </summary>
    public StateCell<TipAfterUiState> State { get; } = new(new(null, false, false));

    public PosTipAfter(PosSession session, PosCardModel card)
    {
        _session = session;
        _card = card;
    }

    /// <summary>Показать чип чаевых для чека.</summary>
    public void Offer(TipAfterTarget target) => State.Value = new(target, false, false);

    /// <summary>Убрать чип, если сейчас ничего не проводится.</summary>
    public void Clear()
    {
        if (!State.Value.Busy)
            State.Value = new(null, false, false);
    }

    /// <summary>Открыть выбор, если чип показан.</summary>
    public void OpenSheet()
    {
        if (State.Value.Target != null)
            State.Value = State.Value with { Open = true };
    }

    /// <summary>Свернуть выбор, чип остаётся.</summary>
    public void CloseSheet()
    {
        if (!State.Value.Busy)
            State.Value = State.Value with { Open = false };
    }

    /// <summary>Скрыть чип целиком, если сейчас ничего не проводится.</summary>
    public void Dismiss()
    {
        if (!State.Value.Busy)
            State.Value = new(null, false, false);
    }

    /// <summary>Процент от подытога чека.</summary>
    public static double Preset(TipAfterTarget t, int percent) => TipAfterPayment.TipFromPercent(t.Subtotal, percent);

    /// <summary>Картой при подключённом терминале — проверка сервером и оплата на терминале; иначе — сразу записью чаевых.</summary>
    public async Task ConfirmAsync(double amount, string method)
    {
        var s = State.Value;
        // Does nothing when no chip is shown, a confirmation is already running, or the amount is
        // zero or negative.
        if (s.Target is not { } t || s.Busy || amount <= 0)
            return;
        SetBusy(true);
        try
        {
            // Only "card" with a known terminal takes this path; "card" without a terminal falls
            // through and is recorded directly like cash.
            if (method == "card" && _card.Terminal.Value is { } info)
            {
                // A terminal charge is already running; wait for its approval or cancellation.
                if (_card.Flow.Busy)
                    return;
                // Сервер проверяет чек до оплаты картой: при отказе платёж не уходит.
                if (await _session.Controller.TipAfterPaymentAsync(t.LocationId, t.OrderId, amount, method, t.ShiftId,
                        "tip_check", null, false, _session.Life) is TipAfterPlan.Rejected gate)
                { Failed(null, gate.Reason); return; }
                // Amount goes to minor units rounded away from zero, e.g. 12.345 becomes 1234.5
                // and then 1235. The order number is sent only when it is positive, formatted with
                // the invariant culture.
                var request = new CardChargeRequest(t.LocationId, t.OrderId,
                    t.OrderNumber is > 0 ? t.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                    (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero), t.Currency.ToUpperInvariant(),
                    PosCardModel.Label(info), info.Vendor ?? PosCardModel.Label(info), "", ReaderTipRequest.Off);
                // Set before Charge so the approval callback can find it; reset if the card model
                // refuses the charge.
                _cardCtx = (t, amount);
                if (!_card.Charge(request, this))
                { _cardCtx = null; return; }
                // The sheet closes while the terminal works; the finally block still clears Busy,
                // so a repeat confirm is held off by _card.Flow.Busy instead.
                State.Value = State.Value with { Open = false };
                return;
            }
            // Прочие способы — сразу записью с новым op_id.
            var txOpId = "tip_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture)
                + Guid.NewGuid().ToString("N")[..4];
            // The final argument true commits the tip; an Ok result applies the amount the server
            // returns, not the one entered. Plan results that are neither Ok nor Rejected change
            // nothing.
            switch (await _session.Controller.TipAfterPaymentAsync(
                       t.LocationId, t.OrderId, amount, method, t.ShiftId, txOpId, null, true, _session.Life))
            {
                case TipAfterPlan.Ok ok:
                    Applied(t, ok.Amount);
                    break;
                case TipAfterPlan.Rejected rj:
                    Failed(null, rj.Reason);
                    break;
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Any failure except cancellation shows the save-error flash; a cancellation
            // propagates, but Busy is still cleared.
            Failed(e, null);
        }
        finally
        { SetBusy(false); }
    }

    /// <summary>Карта одобрена: записать чаевые вместе с чаевыми, введёнными на терминале.</summary>
    public async Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        // Returns false when no charge is pending. The context is cleared before any await, so a
        // repeated callback cannot record the tip twice.
        if (_cardCtx is not var (t, baseAmount))
            return false;
        _cardCtx = null;
        // Adds the tip typed on the reader, e.g. base 5.00 plus 150 minor gives 6.50, rounded to
        // two decimals.
        var amount = Math.Round(baseAmount + readerTip.Minor / 100.0, 2, MidpointRounding.AwayFromZero);
        SetBusy(true);
        try
        {
            // The op id is derived from the terminal's opId, and the terminal payment is attached
            // as JSON.
            if (await _session.Controller.TipAfterPaymentAsync(t.LocationId, t.OrderId, amount, "card", t.ShiftId,
                    TipAfterPayment.CardId(opId), payment.ToJson(), true, _session.Life) is TipAfterPlan.Rejected rj)
            { Failed(null, rj.Reason); return false; }
            Applied(t, amount);
            if (readerTip.Unknown)
            {
                // A risk event and a warning flash are raised only after the tip is recorded, when
                // the reader could not report its own tip.
                _session.Controller.RecordRisk("reader_tip_unrecorded", request.LocationId, 0, "unknown · opId=" + opId, request.OrderId, request.OrderNumber);
                _session.ShowFlash(CardChargeTexts.ReaderTipUnrecorded(_session.Text));
            }
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        { Failed(e, null); return false; }
        finally
        { SetBusy(false); }
    }

    /// <summary>Оплата на терминале прервана: выбор открывается снова.</summary>
    public void Cancelled()
    {
        // Drops the pending charge and reopens the sheet, but only while a chip is still shown.
        _cardCtx = null;
        if (State.Value.Target != null)
            State.Value = State.Value with { Open = true };
    }

    private void Applied(TipAfterTarget t, double amount)
    {
        var s = State.Value;
        // Added grows only if the chip still shows the same order, since Offer may have switched
        // it during the await; e.g. 2.10 plus 1.50 gives 3.60.
        var now = s.Target is { OrderId: var id } x && id == t.OrderId
            ? x with { Added = Math.Round(x.Added + amount, 2, MidpointRounding.AwayFromZero) }
            : s.Target;
        State.Value = s with { Target = now, Open = false };
        _session.ShowFlash(PosAppStrings.TipAfterDone + ": " + OrderDisplay.FormatPrice(amount, t.Currency));
    }

    private void Failed(Exception? e, string? reason)
    {
        if (e != null)
            _session.Log.Error("tip-after", "чаевые после оплаты", e);
        // "other_shift" gets its own text; null, which comes from exceptions, gives the save
        // error; any other reason is shown as not paid.
        _session.ShowFlash(reason switch
        {
            "other_shift" => PosAppStrings.TipAfterOtherShift,
            null => PosAppStrings.PosSaveError,
            _ => PosAppStrings.TipAfterNotPaid,
        });
    }

    /// <summary>
    /// Uses with so the target and Open survive the Busy toggle.
    /// </summary>
    private void SetBusy(bool busy) => State.Value = State.Value with { Busy = busy };
}
