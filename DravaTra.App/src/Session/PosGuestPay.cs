using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using DravaTra.App.Strings;
using DravaTra.Card;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>Оплата <b>одного</b> гостя заказа.
/// Каждый гость оплачивает свой счёт: свои строки и его долю заказа. Тут только состояние
/// диалога (<see cref="State"/>) и передача расчёта контроллеру
/// (<c>PayGuestPartAsync</c>), который применяет оплату.
/// <para>
/// Пречек гостя печатается отдельно (<see cref="PrintPrecheckAsync"/>) с подписью гостя.
/// Оплата картой идёт через <see cref="PosCardModel"/>; одобренный терминалом платёж
/// запоминается, чтобы повторное подтверждение не списывало карту заново.
/// </para>
/// </summary>
/// <remarks>
/// PartId ключует повтор оплаты: он стабилен, пока не изменились заказ, способ, сумма и
/// доли гостя; после успешной оплаты сбрасывается.
/// </remarks>
public sealed class PosGuestPay : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;

    // PartId идемпотентной оплаты: стабилен, пока план не изменился; перерасчёт даёт новый.
    private (string Key, string PartId)? _partKey;

    /// <summary>
    /// Контекст оплаты картой: диалог гостя и его PartId на время работы терминала.
    /// </summary>
    private (GuestPayUi Ui, string PartId)? _cardCtx;

    /// <summary>
    /// Одобренный терминалом платёж гостя: при повторном подтверждении применяется он же,
    /// без нового списания с карты.
    /// </summary>
    private (string SettleId, string PartId, JsonObject Payment)? _approvedCard;

    /// <summary>
    /// Состояние диалога оплаты гостя: гость, заказ, расчёт, смена, занятость, ошибка.
    /// </summary>
    public StateCell<GuestPayUi?> State { get; } = new(null);

    /// <summary>Диалог оплаты гостя (<see cref="GuestPayUi"/>).</summary>
    public PosGuestPay(PosSession session, PosCardModel card, PosOperatorModel op)
    {
        _session = session;
        _card = card;
        _op = op;
    }

    /// <summary>Подпись гостя на бумаге.</summary>
    private static string GuestLabel(int guestNo) =>
        PosAppStrings.ServiceGuestPaperLabel(guestNo.ToString(System.Globalization.CultureInfo.CurrentCulture));

    /// <summary>
    /// Пречек <b>только гостя</b>: его строки и его доля заказа, с кодом счёта, если он
    /// включён в настройках точки.
    /// </summary>
    public async Task PrintPrecheckAsync(OrderSummary order, int guestNo)
    {
        using var touch = PosPrintTouch.Begin();
        try
        {
            var (ap, target) = await PosGuestPaper.PrepareAsync(_session,
                "pos.guest-memo", order.LocationId,
                PosGuestPaper.Channel(order), false, null,
                PosBillPrinters.PrecheckTarget(_session, order.LocationId, false, null), _session.Life);
            var langs = PosGuestPaper.Langs(_session, order, ap);
            var bill = await _session.Controller.GuestPrecheckBillAsync(
                order, guestNo, GuestLabel(guestNo), _session.Life, langs, _session.Locale);
            // A null bill means the guest has nothing to print.
            if (bill == null)
            {
                _session.ShowFlash(PosAppStrings.ServiceGuestPayNothing);
                return;
            }
            var pre = _session.PrecheckText();
            var paperPre = ReceiptLang.PaperText(langs, _session.PrecheckText);
            var billcodeLine = BillCodeLine.Of(
                ap.Block("billCode", _session.Controller.ViewFor(order.LocationId)?.PrecheckBillCode ?? false),
                order.OrderId,
                ReceiptLang.DualBlock(OrdersStrings.Table.Get("BillCodeCaption", langs.Primary),
                    langs.Second is { } l2 ? OrdersStrings.Table.Get("BillCodeCaption", l2) : null));
            var doc = GuestPaper.Precheck(bill, paperPre, BillTime.Paper(DateTimeOffset.Now),
                PosGuestPaper.Branding(_session, order.LocationId),
                PosGuestPaper.Channel(order), langs, billcodeLine,
                order.LocationId, ap: ap);
            var outcome = await PosGuestPaper.PrintAsync(_session, ap, order.LocationId,
                doc, PrecheckPrinter.NewOpId(), pre,
                "precheck", target, _session.Life);
            _session.ShowFlash(outcome switch
            {
                PrecheckOutcome.Queued => PosAppStrings.CashShiftPrintQueued,
                PrecheckOutcome.Failed f => PosAppStrings.BillPrintFailed(f.Reason),
                _ => PosAppStrings.CashShiftPrintedOk,
            });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is not caught and reaches the caller. Any other failure is logged and
            // shown as a print error.
            _session.Log.Error("guest-pay", "пречек гостя", ex);
            _session.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
    }

    /// <summary>
    /// Открыть оплату доли гостя: нужна открытая смена точки; затем расчёт части гостя.
    /// Если расчёт готов — открывается диалог, иначе показывается причина отказа.
    /// </summary>
    public async Task OpenAsync(OrderSummary order, int guestNo)
    {
        var cur = State.Value;
        // Ignored while a payment of the open dialog is being applied.
        if (cur is { Busy: true }) return;
        CashShiftRecord? shift;
        try
        {
            shift = await _session.Controller.CurrentShiftAsync(order.LocationId, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("guest-pay", "смена для оплаты гостя", ex);
            shift = null;
        }
        // A failed shift lookup counts as no shift. An open shift without an Id is refused as
        // well, because the Id is passed as ShiftId when paying.
        if (shift is not { IsOpen: true } open || string.IsNullOrWhiteSpace(open.Id))
        {
            _session.ShowFlash(PosAppStrings.ServiceGuestPayNoShift);
            return;
        }
        GuestPartQuote quote;
        try
        {
            quote = await _session.Controller.GuestPartQuoteAsync(order, guestNo, _session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("guest-pay", "расчёт части гостя", ex);
            _session.ShowFlash(PosAppStrings.PosSaveError);
            return;
        }
        switch (quote)
        {
            case GuestPartQuote.Ready q:
                State.Value = new GuestPayUi(guestNo, order, q, _session.CurrencyOf(order.LocationId),
                    open.Id, open.Cashier?.Sub, CanCard: _card.Terminal.Value != null);
                break;
            case GuestPartQuote.WholeRemainder:
                _session.ShowFlash(PosAppStrings.ServiceGuestPayWhole);
                break;
            case GuestPartQuote.Blocked:
                _session.ShowFlash(PosAppStrings.ServiceGuestPayBlocked);
                break;
            case GuestPartQuote.Empty:
                _session.ShowFlash(PosAppStrings.ServiceGuestPayNothing);
                break;
            case GuestPartQuote.Refused refused:
                _session.ShowFlash(refused.Text);
                break;
        }
    }

    /// <summary>
    /// Закрыть диалог. Пока идёт оплата или терминал занят платежом этого гостя, диалог
    /// не закрывается. При закрытии забывается одобренный картой платёж.
    /// </summary>
    public void Dismiss()
    {
        var cur = State.Value;
        // Also returns when no dialog is open.
        if (cur is not { Busy: false }) return;
        // The dialog stays open while the terminal is working on this guest's request. Otherwise
        // ApprovedAsync could apply a payment for a dialog that is no longer shown.
        if (_card.Flow.Busy && _cardCtx.HasValue) return;
        State.Value = null;
        _approvedCard = null;
    }

    /// <summary>
    /// PartId оплаты гостя: стабилен для того же заказа, способа, суммы и долей гостя
    /// (повтор попадает в ту же партию); иначе выдаётся новый.
    /// </summary>
    private string PartIdFor(GuestPayUi ui, string method)
    {
        // The share key follows the order of Refs. For example, items A×2 and B×1 give "A:2,B:1",
        // and the full key becomes "order|cash|1500|A:2,B:1". The same items in a different order
        // produce a different key. Counts use the invariant culture so the key does not depend on
        // the cashier's locale.
        var shareKey = string.Join(",", ui.Quote.Check.Refs.Select(r => r.ItemId + ":" +
            r.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        var key = $"{ui.Order.OrderId}|{method}|{ui.Quote.Plan.AmountMinor}|{shareKey}";
        // Only the last key is remembered. Switching from cash to card and back yields a new
        // PartId, while repeating the same method, amount and shares reuses it.
        if (_partKey is { } pk && pk.Key == key) return pk.PartId;
        var fresh = GuestCheck.NewPartId();
        _partKey = (key, fresh);
        return fresh;
    }

    /// <summary>
    /// Кассир выбрал способ оплаты. Если этому гостю заказа уже одобрен платёж картой —
    /// применяется он. Картой — запрос на терминал, применение после одобрения
    /// (<see cref="ApprovedAsync"/>); иначе — сразу.
    /// </summary>
    public async Task ConfirmAsync(string method)
    {
        var ui = State.Value;
        if (ui is not { Busy: false }) return;
        // An approved card payment for this guest of the order takes priority over the chosen
        // method. It is reapplied as "card" with its original PartId, so a retry after a failed
        // apply never charges the card again.
        if (_approvedCard is { } ap && ap.SettleId == $"{ui.Order.OrderId}|{ui.GuestNo}")
        {
            await RunAsync(ui, "card", ap.PartId, ap.Payment);
            return;
        }
        var partId = PartIdFor(ui, method);
        if (method == "card")
        {
            var term = _card.Terminal.Value;
            // Returns silently, and the dialog stays as it was.
            if (term == null || _card.Flow.Busy) return; // нет терминала или он занят
            var req = new CardChargeRequest(
                ui.Order.LocationId, ui.Order.OrderId,
                ui.Order.OrderNumber > 0
                    ? ui.Order.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : null,
                ui.Quote.Plan.AmountMinor,
                ui.Currency.ToUpperInvariant(),
                PosCardModel.Label(term), term.Vendor ?? PosCardModel.Label(term), "",
                ReaderTipRequest.Off);
            // Set before Charge so that ApprovedAsync and Cancelled can find the guest and PartId.
            // It is dropped again if the terminal refuses the request.
            _cardCtx = (ui, partId);
            if (!_card.Charge(req, this))
                _cardCtx = null; // терминал не принял запрос
            return;
        }
        await RunAsync(ui, method, partId, null);
    }

    /// <summary>
    /// Применить оплату доли гостя через контроллер. Успех закрывает диалог, сбрасывает
    /// ключи оплаты и показывает итог с результатом фискализации; провал оставляет диалог
    /// открытым с ошибкой.
    /// </summary>
    private async Task<bool> RunAsync(GuestPayUi ui, string method, string partId, JsonObject? terminal)
    {
        // Busy blocks OpenAsync, Dismiss and ConfirmAsync until the payment finishes.
        State.Value = ui with { Busy = true, Error = null };
        try
        {
            if (await _session.Controller.PayGuestPartAsync(
                ui.Order, ui.Quote, method, partId, ui.ShiftId, ui.CashierSub, _op.BuildAudit(), terminal,
                _session.Life) is GuestPartOutcome.Done done)
            {
                // Reset after success so the next payment of this guest gets a fresh PartId.
                _partKey = null;
                _approvedCard = null;
                State.Value = null;
                var num = ui.GuestNo;
                var settled = PosAppStrings.ServiceGuestPayDone(num.ToString(System.Globalization.CultureInfo.CurrentCulture), OrderDisplay.FormatPrice(ui.Amount, ui.Currency));
                _session.ShowFlash($"{settled} · {_session.Controller.FiscalFlashMessage(done.Fiscal)}");
                return true;
            }
            // A non-Done outcome keeps _partKey, so a retry with the same method and amount is
            // keyed to the same part.
            State.Value = ui with { Busy = false, Error = PosAppStrings.ServiceGuestPayFailed };
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Error("guest-pay", "оплата гостя", ex);
            // диалог остаётся открытым с ошибкой
            State.Value = ui with { Busy = false, Error = PosAppStrings.ServiceGuestPayFailed };
            return false;
        }
    }

    /// <summary>
    /// Терминал одобрил платёж гостя (<see cref="ICardChargeOwner"/>): платёж запоминается
    /// и применяется с PartId, выданным при запросе.
    /// </summary>
    public async Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment,
        ReaderTip readerTip)
    {
        if (_cardCtx is not { } ctx) return false;
        // Cleared before applying, so a repeated approval callback finds no context, returns false
        // and cannot apply the payment twice.
        _cardCtx = null;
        var terminal = payment.ToJson();
        // Stored before applying, so if RunAsync fails, the next ConfirmAsync reuses this payment.
        // It is cleared only on success or by Dismiss.
        _approvedCard = ($"{ctx.Ui.Order.OrderId}|{ctx.Ui.GuestNo}", ctx.PartId, terminal);
        return await RunAsync(ctx.Ui, "card", ctx.PartId, terminal);
    }

    /// <summary>Платёж картой отменён или не прошёл: контекст оплаты забывается.</summary>
    public void Cancelled() => _cardCtx = null;
}
