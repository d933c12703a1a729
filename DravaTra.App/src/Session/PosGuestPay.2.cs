/*
 * Pays one guest's share of an order in cash or by card, and prints that guest's precheck.
 * OpenAsync checks for an open shift at the order's location and asks the controller for a quote;
 * only a Ready quote opens the window in State, and every other result just flashes a message.
 * ConfirmAsync either pays at once or starts a terminal charge. The window and part id wait in
 * _cardCtx until the terminal calls back through ApprovedAsync or Cancelled. Part ids and approved
 * terminal payments are kept between attempts, so a retry after a failure reuses them instead of
 * creating a new part or charging again.
 */
using Garvora.Core.Models;
using Garvora.Core.Support;
using System.Text.Json.Nodes;
using Garvora.Device;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using DravaTra.Card;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Session;

/// <summary>Оплата части гостя: окно с суммой его доли, оплата наличными или картой через
/// терминал.</summary>
public sealed class PosGuestPay : ICardChargeOwner
{
    private readonly PosSession _session;
    private readonly PosCardModel _card;
    private readonly PosOperatorModel _op;

    /// <summary>Ключ попытки (заказ, способ, сумма, позиции) → id части: повтор после сбоя
    /// пошлёт тот же id.</summary>
    private (string Key, string PartId)? _partKey;
    /// <summary>
    /// Window snapshot and part id for a terminal charge in progress. It is set before Charge, and
    /// cleared if Charge refuses, on approval, or on cancel.
    /// </summary>
    private (GuestPayUi Ui, string PartId)? _cardCtx;
    /// <summary>
    /// Terminal result kept after approval, so ConfirmAsync can retry the payment with the same
    /// part id and terminal data. It is cleared on successful payment or on Dismiss.
    /// </summary>
    private (string OrderId, int GuestNo, string PartId, JsonObject Terminal)? _approvedCard;

    /// <summary>Состояние под UiStore: открытое окно, занятость, ошибка.</summary>
    public StateCell<GuestPayUi?> State { get; } = new(null);

    public PosGuestPay(PosSession session, PosCardModel card, PosOperatorModel op)
    {
        _session = session;
        _card = card;
        _op = op;
    }

    /// <summary>Печатная метка гостя.</summary>
    private static string GuestLabel(int guestNo) =>
        DravaTra.App.Strings.PosAppStrings.ServiceGuestPaperLabel(guestNo.ToString(System.Globalization.CultureInfo.CurrentCulture));

    /// <summary>Пречек гостя: печать его части счёта без фискализации.</summary>
    public async Task PrintPrecheckAsync(OrderSummary order, int guestNo)
    {
        try
        {
            // Receipt languages come from the session locale plus the location's optional second
            // language.
            var langs = ReceiptLang.Defaults(_session.Locale, _session.Controller.ViewFor(order.LocationId)?.ReceiptSecondLanguage);
            var bill = await _session.Controller.GuestPrecheckBillAsync(
                order, guestNo, GuestLabel(guestNo), _session.Life, langs, _session.Locale);
            // A null bill means the guest has nothing to print, so the method only flashes a
            // message.
            if (bill is null)
            {
                _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.ServiceGuestPayNothing);
                return;
            }
            var caption = _session.PrecheckText();
            // With a second language the paper caption is bilingual, while the single-language
            // caption still goes to PrintAsync.
            var paperCaption = langs.Second is null
                ? caption
                : ReceiptLang.PaperText(langs, _session.PrecheckText);
            var block1 = DravaTra.App.Strings.OrdersStrings.BillCodeCaption;
            var block2 = langs.Second is { } lang2
                ? DravaTra.App.Strings.OrdersStrings.Table.Get("BillCodeCaption", lang2)
                : null;
            // The bill code line depends on the location's PrecheckBillCode flag; the == true
            // makes a missing location view count as off.
            var billCode = BillCodeLine.Of(
                _session.Controller.ViewFor(order.LocationId)?.PrecheckBillCode == true,
                order.OrderId,
                ReceiptLang.DualBlock(block1, block2));
            var doc = PrecheckDocument.Build(
                bill, paperCaption, BillTime.Paper(DateTimeOffset.Now), null, billCode);
            var result = await _session.SlipPrinter.PrintAsync(
                order.LocationId, doc, PrecheckPrinter.NewOpId(), caption, _session.Life, "precheck");
            // Queued and Failed get their own messages; any other outcome is reported as printed.
            _session.ShowFlash(result switch
            {
                PrecheckOutcome.Queued => DravaTra.App.Strings.PosAppStrings.CashShiftPrintQueued,
                PrecheckOutcome.Failed f => DravaTra.App.Strings.PosAppStrings.BillPrintFailed(f.Reason),
                _ => DravaTra.App.Strings.PosAppStrings.CashShiftPrintedOk,
            });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("guest-pay", "пречек гостя", e);
            _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.BillPrintFailed(e.Message));
        }
    }

    /// <summary>Открыть окно: нужна открытая смена локации, доля гостя считается ядром.</summary>
    public async Task OpenAsync(OrderSummary order, int guestNo)
    {
        // Ignored while a payment is running, so the busy window is not replaced.
        if (State.Value is { Busy: true }) return;
        CashShiftRecord? shift;
        // A failure to fetch the shift is logged as a warning and then handled like having no
        // shift.
        try { shift = await _session.Controller.CurrentShiftAsync(order.LocationId, _session.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Warn("guest-pay", "смена для оплаты гостя", e);
            shift = null;
        }
        // Needs an open shift with a non-blank id, because that id is stored as ShiftId and passed
        // to the payment.
        if (shift is not { IsOpen: true } open || string.IsNullOrWhiteSpace(open.Id))
        {
            _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.ServiceGuestPayNoShift);
            return;
        }
        GuestPartQuote quote;
        try { quote = await _session.Controller.GuestPartQuoteAsync(order, guestNo, _session.Life); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("guest-pay", "расчёт части гостя", e);
            _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.PosSaveError);
            return;
        }
        switch (quote)
        {
            case GuestPartQuote.Ready ready:
                // CanCard reflects whether a terminal is set at opening time; it is not recomputed
                // while the window stays open.
                State.Value = new GuestPayUi(guestNo, order, ready,
                    _session.CurrencyOf(order.LocationId), open.Id, open.Cashier?.Sub,
                    _card.Terminal.Value is not null);
                break;
            case GuestPartQuote.WholeRemainder:
                _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.ServiceGuestPayWhole);
                break;
            case GuestPartQuote.Blocked:
                _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.ServiceGuestPayBlocked);
                break;
            case GuestPartQuote.Empty:
                _session.ShowFlash(DravaTra.App.Strings.PosAppStrings.ServiceGuestPayNothing);
                break;
            case GuestPartQuote.Refused refused:
                _session.ShowFlash(refused.Text);
                break;
        }
    }

    /// <summary>Закрыть окно (только вне занятости и карточной транзакции).</summary>
    public void Dismiss()
    {
        // Closes only an open, non-busy window, and not while the card flow is busy with a charge
        // started here (_cardCtx set).
        if (State.Value is { Busy: false })
        {
            if (!_card.Flow.Busy || _cardCtx is null)
            {
                State.Value = null;
                _approvedCard = null;
            }
        }
    }

    private string PartIdFor(GuestPayUi ui, string method)
    {
        // Builds the key from the order id, method, amount in minor units and ref:qty pairs in
        // quote order, for example "O1|cash|1250|a:2,b:1". The same key returns the stored id. Any
        // change makes a new id and replaces the single stored pair.
        var refs = string.Join(",", ui.Quote.Check.Refs.Select(r => r.Ref + ":" + r.Qty.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        var key = $"{ui.Order.OrderId}|{method}|{ui.Quote.Plan.AmountMinor}|{refs}";
        if (_partKey is { } pk && pk.Key == key)
            return pk.PartId;
        var id = GuestCheck.NewPartId();
        _partKey = (key, id);
        return id;
    }

    /// <summary>Подтвердить способ оплаты: карта идёт через терминал, остальное — сразу в оплату.
    /// Уже одобренная терминалом карта проводится повторно без нового списания.</summary>
    public async Task ConfirmAsync(string method)
    {
        // Requires an open window that is not busy.
        if (State.Value is not { Busy: false } ui) return;
        // An approved card for this guest of the order always goes straight to payment, whatever
        // method was chosen, so the card is never charged twice.
        if (_approvedCard is { } approved && approved.OrderId == ui.Order.OrderId
            && approved.GuestNo == ui.GuestNo)
        {
            await RunAsync(ui, "card", approved.PartId, approved.Terminal);
            return;
        }
        var partId = PartIdFor(ui, method);
        if (method == "card")
        {
            var terminal = _card.Terminal.Value;
            // With no terminal, or with the card flow already busy, the call returns silently.
            if (terminal is null || _card.Flow.Busy) return;
            // The order number is sent only when positive, the currency is upper-cased, and reader
            // tips are off.
            var request = new CardChargeRequest(
                ui.Order.LocationId,
                ui.Order.OrderId,
                ui.Order.OrderNumber > 0
                    ? ui.Order.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : null,
                ui.Quote.Plan.AmountMinor,
                ui.Currency.ToUpperInvariant(),
                PosCardModel.Label(terminal),
                terminal.Vendor ?? PosCardModel.Label(terminal),
                "",
                ReaderTipRequest.Off);
            // The context is set before Charge so the ApprovedAsync or Cancelled callback can find
            // it, and dropped if Charge refuses the request.
            _cardCtx = (ui, partId);
            if (!_card.Charge(request, this))
                _cardCtx = null;
            return;
        }
        await RunAsync(ui, method, partId, null);
    }

    private async Task<bool> RunAsync(GuestPayUi ui, string method, string partId, JsonObject? terminal)
    {
        // Busy blocks OpenAsync, ConfirmAsync and Dismiss during the call, and the previous error
        // is cleared.
        State.Value = ui with { Busy = true, Error = null };
        try
        {
            var outcome = await _session.Controller.PayGuestPartAsync(ui.Order, ui.Quote, method, partId,
                ui.ShiftId, ui.CashierSub, _op.BuildAudit(null), terminal, _session.Life);
            if (outcome is GuestPartOutcome.Done done)
            {
                // After success the part key is cleared, so the next payment gets a fresh id, and
                // the approved card is forgotten.
                _partKey = null;
                _approvedCard = null;
                State.Value = null;
                var text = DravaTra.App.Strings.PosAppStrings.ServiceGuestPayDone(
                    ui.GuestNo.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    OrderDisplay.FormatPrice(ui.Amount, ui.Currency));
                _session.ShowFlash(text + " · " + _session.Controller.FiscalFlashMessage(done.Fiscal));
                return true;
            }
            // Any result other than Done keeps the window open with an error. The part key and
            // approved card stay, so a retry reuses them.
            State.Value = ui with { Busy = false, Error = DravaTra.App.Strings.PosAppStrings.ServiceGuestPayFailed };
            return false;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _session.Log.Error("guest-pay", "оплата гостя", e);
            State.Value = ui with { Busy = false, Error = DravaTra.App.Strings.PosAppStrings.ServiceGuestPayFailed };
            return false;
        }
    }

    public async Task<bool> ApprovedAsync(CardChargeRequest request, string opId, CardTerminalPayment payment, ReaderTip readerTip)
    {
        // Returns false when no charge from this class is pending.
        if (_cardCtx is not { } ctx) return false;
        _cardCtx = null;
        var terminal = payment.ToJson();
        // The approval is stored before paying, so if the payment fails, ConfirmAsync can retry it
        // without a second terminal charge.
        _approvedCard = (ctx.Ui.Order.OrderId, ctx.Ui.GuestNo, ctx.PartId, terminal);
        return await RunAsync(ctx.Ui, "card", ctx.PartId, terminal);
    }

    /// <summary>
    /// Only drops the pending context; the window stays open and not busy.
    /// </summary>
    public void Cancelled() => _cardCtx = null;
}
