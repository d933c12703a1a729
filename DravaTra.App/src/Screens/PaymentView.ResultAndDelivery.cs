/*
 * Handles the card confirmation, the panel shown after a payment attempt, reprinting, and sending
 * a copy of the receipt to the customer's contact. SubmitManualCard sets _submitted and starts the
 * host's confirmation. ConfirmThenRearmAsync clears the flag only if the same order is still
 * waiting with no progress. Result turns the PaymentProgress into a sending, failed or done panel
 * and points _primary at the matching action. The receipt contact moves through
 * ResetReceiptContact, then ArmReceiptContact, then StartDelivery, then DeliverAsync, and the
 * outcome lands in _delivery for PaidReceiptDelivery to show, or in a flash if the screen has
 * moved to another order.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Auth.Canon;
using Garvora.Auth.UI;
using Garvora.Core.Config;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Icons;
using DravaTra.Money;
using Garvora.Orders.Pay;
using DravaTra.Money.GiftReceipt;
using DravaTra.Service.Training;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>
    /// Confirms a card payment entered by hand, once per screen. _submitted stays set until
    /// ConfirmThenRearmAsync re-arms it, so repeated taps send nothing more.
    /// </summary>
    void SubmitManualCard()
    {
        if (!_submitted && _host.State.Value is { Paying: { } p })
        {
            var pay = Figures(p);
            // The tender is resolved from the cash field text against the payable amount from
            // Figures, and CanConfirm checks it together with the shift block for the "card"
            // method.
            var tender = CashTender.Resolve(_cash.Text, pay.Payable);
            if (CheckoutLogic.CanConfirm(CheckoutLogic.PayBlocked(true, _shifts, _shiftId), false,
                    "card", tender))
            {
                _submitted = true;
                // If no shift matches _shiftId, the shift id and cashier sub in the PayChoice are
                // both null.
                var current = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
                var (_, _, extras) = PayOptionsChoice(p, pay.Payable, tender);
                _ = ConfirmThenRearmAsync(_host.ConfirmManualCardAsync(new PayChoice(
                    pay.Tip, "card", current?.Id, current?.Cashier.Sub, Extras: extras)));
                // Render runs right after _submitted is set, so the screen shows the submitted
                // state before the host answers.
                Render();
            }
        }
    }
    /// <summary>
    /// Waits for a confirmation and re-enables submitting if it led nowhere. _orderId is captured
    /// before the await so a later change of order can be detected. Errors other than cancellation
    /// are logged and swallowed, and cancellation propagates out of this task.
    /// </summary>
    async Task ConfirmThenRearmAsync(Task confirm)
    {
        var orderId = _orderId;
        try { await confirm; }
        catch (Exception e) when (e is not OperationCanceledException) { Session.Log.Warn("checkout", "подтверждение оплаты", e); }
        // It re-arms only when all of these hold: still submitted, same order, card flow not busy,
        // and the host still shows Paying for that order with Progress null. That means no result
        // screen followed, so the cashier may try again.
        if (_submitted && _orderId == orderId && !_checkout.Models.Card.Flow.Busy
            && _host.State.Value is { Paying: { } p, Progress: null } && p.Order.OrderId == orderId)
        {
            _submitted = false;
            Render();
        }
    }
    /// <summary>
    /// Builds the result area for the current progress. Sending shows a spinner, Failed offers
    /// retry and close, and Done shows the summary and the follow-up actions. Any other progress
    /// value gives an empty panel and leaves _primary unchanged.
    /// </summary>
    UIElement Result(PaymentProgress progress, string cur, double change)
    {
        var root = new StackPanel();
        switch (progress)
        {
            case PaymentProgress.Sending:
                var spinner = MoneyUx.Busy(6, new Thickness(0, 0, 12, 0));
                spinner.Width = 28;
                spinner.VerticalAlignment = VerticalAlignment.Center;
                root.Children.Add(Ux.Group("payment-sending",
                    Ux.Row(spinner, Ux.Text(PosAppStrings.PosPaySending, "Garvora.Text.Body")),
                    PosAppStrings.PosPaySending));
                break;
            case PaymentProgress.Failed f:
                var failed = Ux.Column(2,
                    MoneyUx.ToneLine("✖ " + PosAppStrings.PosPayFailedTitle,
                        BannerTone.Error, "Pos.Text.Body", true),
                    MoneyUx.ToneLine(f.Error, BannerTone.Error, "Pos.Text.Caption", false));
                var retry = Ux.Wide(Ux.Button(PosAppStrings.PosPayRetry, "payment-retry", (Action)(
                    () => _host.RetryAsync()), ButtonKind.Critical), 8);
                retry.Margin = new Thickness(0, 12, 0, 8);
                var close = Ux.Wide(Ux.Button(PosAppStrings.PosPayClose, "payment-close", (Action)(
                    () => _host.CloseResult())));
                root.Children.Add(Ux.Group("payment-failed",
                    Ux.Column(0, MoneyUx.ToneBox(failed, BannerTone.Error), retry, close),
                    PosAppStrings.PosPayFailedTitle));
                // _primary runs the same retry as the retry button.
                _primary = () => _host.RetryAsync();
                break;
            case PaymentProgress.Done d:
                // Offline and training results are treated alike here: both suppress the
                // receipt-not-recorded warning, the pending canon line and the delivery section.
                var offline = _host.State.Value.ResultOffline || _host.State.Value.ResultTraining;
                var done = new StackPanel();
                var summary = "✔ " + PosAppStrings.PosPaidSummary(Ux.Price(d.Total, cur),
                    MethodLabel(d.Method), Ux.Price(d.Tip, cur));
                done.Children.Add(MoneyUx.ToneBox(MoneyUx.ToneLine(summary, BannerTone.Success,
                    "Pos.Text.Title", false), BannerTone.Success));
                if (_host.State.Value.ResultTraining)
                    done.Children.Add(ResultLine("🎓",
                        PosTrainingTexts.ForLocale(Session.Locale).SaleNote,
                        BannerTone.Warning, "pos-training-sale-note"));
                // Change is shown only when positive, so exact payment or a zero value adds no
                // change box.
                if (change > 0)
                {
                    var amount = MoneyUx.Numeric(MoneyUx.ToneLine(PosAppStrings.CashTenderChange(
                        Ux.Price(change, cur)), BannerTone.Success, "Pos.Text.Total"));
                    var box = MoneyUx.ToneBox(amount, BannerTone.Success);
                    box.Margin = new Thickness(0, 8, 0, 0);
                    done.Children.Add(Ux.Group("payment-done-change", box, amount.Text));
                }
                // Чек не записан в реестр — предупреждаем (кроме офлайна и обучения).
                if (d.ReceiptRecorded == false && !offline)
                    done.Children.Add(ResultLine("⚠", PosAppStrings.PosPayReceiptNotRecorded,
                        BannerTone.Warning, "payment-receipt-failed"));
                if (d.FiscalText is { } fiscal)
                {
                    // FiscalOk picks the line: true gives the receipt line, false gives a warning,
                    // and null means fiscalisation was skipped and gives an info line.
                    done.Children.Add(d.FiscalOk is { } fiscalOk
                        ? fiscalOk
                            ? ResultLine("🧾", fiscal, id: "payment-fiscal-ok")
                            : ResultLine("⚠", fiscal, BannerTone.Warning, "payment-fiscal-failed")
                        : ResultLine("ℹ", fiscal, id: "payment-fiscal-skipped"));
                    if (d.FiscalOk == false)
                    {
                        var raw = FiscalRaw(fiscal);
                        var fix = Ux.Wide(Ux.Button(PosFiscalOpsTexts.For(Session.Locale).Fix,
                            "payment-fiscal-fix", (Action)(
                                () => FiscalErrorView.Show(_shell, _orderId!, raw, summary))));
                        fix.Margin = new Thickness(0, 8, 0, 0);
                        done.Children.Add(fix);
                        // Result runs on every Render, so _fiscalErrorShownFor limits the
                        // automatic error dialog to once per order. The Fix button can reopen it,
                        // and BeginInvoke opens it only after the current build finishes.
                        if (_fiscalErrorShownFor != _orderId)
                        {
                            _fiscalErrorShownFor = _orderId;
                            Dispatcher.BeginInvoke((Action)(() =>
                                FiscalErrorView.Show(_shell, _orderId!, raw, summary)));
                        }
                    }
                }
                // Confirmed and Unconfirmed always get a line. Null gets a pending line only
                // online, and any other value adds nothing.
                switch (d.Canon)
                {
                    case CanonOutcome.Confirmed:
                        done.Children.Add(ResultLine("✔", PosAppStrings.PosPayCanonConfirmed,
                            BannerTone.Success, "payment-canon-confirmed"));
                        break;
                    case CanonOutcome.Unconfirmed:
                        done.Children.Add(ResultLine("✖", PosAppStrings.PosPayCanonUnconfirmed,
                            BannerTone.Error, "payment-canon-unconfirmed"));
                        break;
                    case null when !offline:
                        done.Children.Add(ResultLine("⏳", PosAppStrings.PosPayCanonPending,
                            id: "payment-canon-pending"));
                        break;
                }
                // _doneButtons is emptied here, before the DoneButton calls below in this build.
                _doneButtons.Clear();
                // Отправка копии чека покупателю — только для онлайн-чека (не офлайн, не обучение).
                if (!offline)
                    done.Children.Add(PaidReceiptDelivery(d));
                // The reprint button gets d.ReceiptRecorded == true, the same flag the send and QR
                // buttons get, so both null and false count as not recorded.
                var reprint = DoneButton("payDoneReprint", Ux.Wide(PosActionIcon.With(Ux.Button(
                    PosAppStrings.ServiceReceiptCopy, "payment-done-reprint", (Action)(
                        () => _ = ReprintPaidAsync()), ButtonKind.Normal, d.ReceiptRecorded == true),
                    PosIconName.Receipt)), PosAppStrings.ServiceReceiptCopy, PosIconName.Receipt);
                reprint.Margin = new Thickness(0, 16, 0, 0);
                done.Children.Add(reprint);
                var next = DoneButton("payDoneNext", Ux.Wide(Ux.Button(ExitLabel(),
                    "payment-to-tables", (Action)(() => _host.CloseResult()),
                    ButtonKind.Primary)),
                    ExitLabel());
                next.Margin = new Thickness(0, 8, 0, 0);
                done.Children.Add(next);
                ArrangeDone(done, _orderLocationId);
                root.Children.Add(Ux.Group("payment-done", done, summary));
                // _primary closes the result, matching the next button.
                _primary = () => _host.CloseResult();
                break;
        }
        return root;
    }
    // Выход после расчёта: в основном режиме — к списку столов, иначе — новый чек.
    string ExitLabel() => Session.Prefs.ServiceMode != default
        ? PosAppStrings.CashTenderNewCheck
        : PosAppStrings.PosPayToTables;
    /// <summary>
    /// Prints a copy of this order's sale receipt with the result's paper extras. It falls back to
    /// printing the last receipt when the order or location id is missing, the history is null, no
    /// sale is found, or the lookup fails. Ids are captured before any await.
    /// </summary>
    async Task ReprintPaidAsync()
    {
        var receipts = _shell.Models.Receipts;
        Receipt? rc = null;
        var orderId = _orderId;
        var locationId = _orderLocationId;
        if (orderId is not null && locationId is not null)
        {
            try
            {
                // The history is disposed after the lookup, and SaleOfOrder runs off the UI thread
                // under the session lifetime token.
                using var history = await Session.Controller.OpenReceiptsHistoryAsync(locationId, Session.Life);
                rc = history is null ? null
                    : await Task.Run(() => history.SaleOfOrder(orderId), Session.Life);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Session.Log.Warn("checkout", "копия чека оплаты: реестр чеков", ex);
            }
        }
        if (rc is not null)
            await receipts.PrintCopyAsync(PaidPaperExtras.OnPaper(rc, _host.State.Value.ResultPaper));
        else
            await receipts.PrintLastAsync();
    }
    ReceiptSendTexts ReceiptT => ReceiptSendTexts.ForLocale(Session.Locale);
    /// <summary>
    /// Falls back to the current location's country when the location is unknown or has no country.
    /// </summary>
    string? CountryOf(string locationId) =>
        Session.Location(locationId)?.Country ?? Session.CurrentLocation?.Country;
    /// <summary>
    /// SMS is judged available from whether the current auth circuit is Russia.
    /// </summary>
    bool SmsAvailable => ReceiptSendRules.SmsAvailable(Session.Auth.Sessions.CurrentCircuit == BrandCircuit.Russia);
    /// <summary>
    /// The contact field exists only if the controller has a view for the location and the
    /// "receiptContact" command is shown there, defaulting to hidden.
    /// </summary>
    bool ReceiptContactShown(string locationId) =>
        Session.Controller.ViewFor(locationId) is { } view && PosPcCommands.Shown(view, "receiptContact", false);
    // Новый экран оплаты = новый контакт (не тянуть e-mail прошлого чека).
    void ResetReceiptContact(string locationId)
    {
        _receiptContact.Text = "";
        _paperless = false;
        _armedContact = null;
        _paidOrder = null;
        _deliveryFor = null;
        _delivery = null;
        // Caps are cleared as well, so a previous location's caps cannot offer paperless here.
        _contactCaps = null;
        // Возможности кассы нужны только для видимого поля в RU — иначе это
        // лишний сетевой вызов на каждый экран оплаты.
        if (ReceiptSendRules.IsRu(CountryOf(locationId)) && ReceiptContactShown(locationId))
            _ = LoadContactCapsAsync(locationId);
    }
    /// <summary>
    /// Fetches the register's fiscal status to learn the contact capabilities. On failure caps stay
    /// null, so nothing depending on them is offered.
    /// </summary>
    async Task LoadContactCapsAsync(string locationId)
    {
        ReceiptContactCaps? caps = null;
        try { caps = ReceiptContactCaps.Of(await Session.Bridge.FiscalStatusAsync(locationId, Session.Life)); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { Session.Log.Warn("checkout", "возможности кассы для чека на e-mail", ex); }
        // A late answer for a location the screen no longer shows is dropped.
        if (_orderLocationId != locationId) return;
        _contactCaps = caps;
        Render();
    }
    // Контакт из поля — до взведения. Без выбора точки контакта нет.
    ReceiptContact? CurrentContact()
    {
        var locationId = _orderLocationId;
        return locationId is not null && ReceiptContactShown(locationId)
            ? ReceiptSendRules.Parse(_receiptContact.Text, CountryOf(locationId)) : null;
    }
    // Взводит доставку для текущего чека (_orderId); «без печати» — только если
    // касса это поддерживает.
    void ArmReceiptContact()
    {
        // Without a current order nothing is armed, and _armedContact keeps its previous value.
        if (_orderId is not { } orderId) return;
        var contact = CurrentContact();
        // A hidden field or unparsed text arms a null contact. StartDelivery later reads
        // _armedContact.
        _armedContact = contact;
        var ru = ReceiptSendRules.IsRu(CountryOf(_orderLocationId));
        // The paperless flag goes through only if the cashier chose it and PaperlessSupported
        // accepts the caps for this country.
        Session.ReceiptContact.Arm(orderId, contact, ru,
            _paperless && ReceiptSendRules.PaperlessSupported(_contactCaps, ru));
    }
    // Поле контакта покупателя на экране оплаты; без команды receiptContact секции нет.
    FrameworkElement ReceiptContactSection(PayingState p)
    {
        var loc = p.Order.LocationId;
        // Returns null when the command is hidden, so callers must skip a null section.
        if (!ReceiptContactShown(loc)) return null!;
        var t = ReceiptT;
        var country = CountryOf(loc);
        var isRu = ReceiptSendRules.IsRu(country);
        var panel = new StackPanel();
        // The same _receiptContact box is reused across renders, so it is detached from its old
        // parent first: a WPF element can have only one parent, and reusing it keeps the typed
        // text.
        Detach(_receiptContact);
        _receiptContact.ToolTip = t.ContactPlaceholder;
        panel.Children.Add(Ux.Labeled(t.ContactLabel, _receiptContact));
        // Each Slot gets a condition lambda and a builder. The method picker depends on RU plus
        // caps reporting paperless support, while the send and scan row depends on _paperless and
        // the country.
        panel.Children.Add(Slot(() => _contactCaps is { PaperlessSupported: true } && isRu,
            () => Ux.Labeled(PosAppStrings.PosPaymentMethodLabel, MethodPicker(BrandCircuit.Russia))));
        panel.Children.Add(Slot(() => ReceiptSendRules.OfferedSend(true, _paperless, isRu, country),
            () => Ux.Row(
                Ux.Wide(Ux.Button(t.SendPaid, "pos-receipt-contact-send",
                    () => OpenReceiptSend(false)), 8),
                Ux.Button("▦ " + t.Scan, "pos-receipt-contact-scan",
                    () => OpenReceiptSend(true)))));
        // The other-receipt button depends on the service mode and whether the printer is listed
        // in the location's DevicesOff.
        panel.Children.Add(Slot(() => ReceiptSendRules.DevicePromptOffered(Session.Prefs.ServiceMode, true,
                Session.Controller.ViewFor(loc)?.DevicesOff.Contains(BrandPosDevices.Printer) == true),
            () =>
        {
            var otherReceipt = Ux.Wide(Ux.Button("✉\uFE0F " + t.OtherReceipt, "pay-other-receipt",
                () => OpenOtherReceipt(p)));
            ApplyText(otherReceipt, t.OtherReceipt);
            otherReceipt.Margin = new Thickness(0, 4, 0, 0);
            return (FrameworkElement)otherReceipt;
        }));
        var section = (FrameworkElement)Ux.Group("pos-receipt-contact", panel, t.ContactLabel);
        section.Margin = new Thickness(0, 12, 0, 0);
        return section;
    }
    // После расчёта — доставка чека на взведённый контакт.
    void StartDelivery(string orderId)
    {
        // _deliveryFor is recorded even when nothing is armed or no location is set, in which case
        // no delivery starts.
        _deliveryFor = orderId;
        if (_armedContact is not { } contact || _orderLocationId is not { } loc) return;
        // The stamped flag is read before Disarm and passed on as ofd.
        var ofd = Session.ReceiptContact.Stamped(orderId);
        Session.ReceiptContact.Disarm(orderId);
        _ = DeliverAsync(orderId, loc, contact, ofd);
    }
    async Task DeliverAsync(string orderId, string loc, ReceiptContact contact, bool ofd)
    {
        ReceiptDelivery delivery;
        try
        {
            // AfterSaleAsync gets the contact, the ofd flag, SMS availability, and a callback that
            // looks up the paid receipt. Any failure except cancellation becomes
            // Failed(NotDelivered), and cancellation ends silently.
            delivery = await ReceiptSendDelivery.AfterSaleAsync(contact, ofd, SmsAvailable,
                ct => FindPaidReceiptAsync(orderId, loc, ct),
                new ReceiptSendClient(Session.Money), Session.Locale, null, Session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("checkout", "копия чека покупателю", ex);
            delivery = new ReceiptDelivery.Failed(ReceiptSendError.NotDelivered);
        }
        catch (OperationCanceledException) { return; }
        // The outcome is shown inline only while the view is loaded and still on this order;
        // otherwise it appears as a flash.
        if (_orderId == orderId && IsLoaded)
        {
            _delivery = delivery;
            Render();
            AutoNextIfDone();
        }
        else if (delivery is not null)
            Session.ShowFlash(DeliveryLine(delivery));
    }
    // Чек продажи заказа из реестра чеков точки; null — не нашли.
    async Task<Receipt?> FindPaidReceiptAsync(string orderId, string loc, CancellationToken ct)
    {
        // Same lookup as ReprintPaidAsync but with the caller's token and no catch, so errors
        // reach DeliverAsync.
        using var history = await Session.Controller.OpenReceiptsHistoryAsync(loc, ct);
        return history is null ? null
            : await Task.Run(() => history.SaleOfOrder(orderId), ct);
    }
    /// <summary>
    /// Ofd and Sent name the recipient. Any other outcome, including Failed, shows the failure
    /// text.
    /// </summary>
    string DeliveryLine(ReceiptDelivery d) => d switch
    {
        ReceiptDelivery.Ofd o => "✉\uFE0F " + ReceiptSendTexts.Fill(ReceiptT.DeliveredOfd, "to", o.To),
        ReceiptDelivery.Sent s => "✉\uFE0F " + ReceiptSendTexts.Fill(ReceiptT.DeliveredCopy, "to", s.To),
        _ => "⚠ " + ReceiptT.DeliveryFailed,
    };
    // Итог доставки и кнопки отправки копии чека и печатных документов после расчёта.
    FrameworkElement PaidReceiptDelivery(PaymentProgress.Done d)
    {
        var t = ReceiptT;
        var panel = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        // A Failed outcome gets a warning tone, and every other outcome a success tone.
        if (_delivery is { } delivery)
            panel.Children.Add(delivery is ReceiptDelivery.Failed
                ? MoneyUx.ToneLine(DeliveryLine(delivery), BannerTone.Warning, "Pos.Text.Body", false)
                : MoneyUx.ToneLine(DeliveryLine(delivery), BannerTone.Success, "Pos.Text.Body", false));
        // The send, QR and gift buttons all receive this flag, so they depend on a recorded
        // receipt.
        var recorded = d.ReceiptRecorded == true;
        var send = DoneButton("payDoneSend", MoneyUx.Target(Ux.Button($"✉\uFE0F {t.SendButton}",
            Ux.Id("pos-paid-receipt-send"), () => OpenReceiptSend(false), ButtonKind.Normal, recorded)),
            $"✉\uFE0F {t.SendButton}");
        var scan = DoneButton("payDoneQr", MoneyUx.Target(Ux.Button($"▦ {t.QrButton}",
            Ux.Id("pos-paid-receipt-qr"), () => OpenReceiptSend(true), ButtonKind.Normal, recorded)),
            $"▦ {t.QrButton}");
        // Отправка и QR — одной строкой в две равные колонки.
        var row = new UniformGrid { Rows = 1, Columns = 2, Margin = new Thickness(0, 6, 0, 0) };
        scan.Margin = new Thickness(8, 0, 0, 0);
        row.Children.Add(send);
        row.Children.Add(scan);
        panel.Children.Add(row);
        // The order ticket appears only if the paper order belongs to the paid order and
        // OrderTicketOn allows it for the session.
        if (_paperOrder is { } taxSale && taxSale.OrderId == _paidOrder
            && PosPaperDocs.OrderTicketOn(Session, taxSale))
        {
            var label = PosPaperDocs.Label("pos.order-ticket");
            var ticket = DoneButton("payDoneOrderTicket", MoneyUx.Target(Ux.Button(label,
                Ux.Id("pos-paid-order-ticket"), () => PosPaperDocs.OrderTicketAsync(Session, taxSale))),
                label);
            ticket.Margin = new Thickness(0, 6, 0, 0);
            panel.Children.Add(ticket);
        }
        // Листок с Wi-Fi — если он включён для точки.
        if (_orderLocationId is { } wifiLoc && PosPaperDocs.WifiOn(Session, wifiLoc))
        {
            var words = new PosPrintDocsWords(Session.Locale);
            var wifiButton = MoneyUx.Target(Ux.Button(words.WifiButton, Ux.Id("pos-paid-wifi"),
                () => PrintDocsWifiSlip.Open(_shell, wifiLoc)));
            wifiButton.Margin = new Thickness(0, 6, 0, 0);
            panel.Children.Add(wifiButton);
        }
        // Подарочный чек — если он размещён в заказе.
        if (_shell.TakingView is { } taking && taking.GiftReceiptPlaced)
        {
            var gift = PosGiftReceiptTexts.ForLocale(Session.Locale);
            var giftButton = MoneyUx.Target(Ux.Button("🎁 " + gift.Button,
                Ux.Id("pos-paid-gift-receipt"),
                () => OpenPaidGiftReceiptAsync(taking), ButtonKind.Normal, recorded));
            giftButton.Margin = new Thickness(0, 6, 0, 0);
            panel.Children.Add(giftButton);
        }
        return Ux.Group("pos-paid-receipt-delivery", panel);
    }
}
