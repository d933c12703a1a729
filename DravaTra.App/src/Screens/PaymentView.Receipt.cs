using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Config;
using Garvora.Core.Support;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>Gives a button its plain text as the accessible name and tooltip (its content may carry a glyph).</summary>
    static void ApplyText(Button button, string text)
    {
        AutomationProperties.SetName(button, text);
        button.ToolTip = text;
    }

    /// <summary>
    /// How the guest gets the receipt where the register can skip paper (the 54-FZ circuit): paper and electronic,
    /// or electronic only. The choice is armed with the contact.
    /// </summary>
    UIElement MethodPicker(BrandCircuit circuit)
    {
        var ru = circuit is BrandCircuit.Russia or BrandCircuit.Ru;
        var allowed = ReceiptSendRules.PaperlessSupported(_contactCaps, ru);
        var t = ReceiptT;
        void Pick(bool paperless)
        {
            if (_paperless == paperless) return;
            _paperless = paperless && allowed;
            ArmReceiptContact();
            Render();
        }
        return Ux.Wrap(
            TouchChip("🧾 " + t.SendPaid, !_paperless, "pos-receipt-medium-paper", () => Pick(false)),
            TouchChip("✉ " + t.ContactLabel, _paperless, "pos-receipt-medium-paperless", () => Pick(true)));
    }

    /// <summary>Sends this bill's receipt to another contact or device through the shared send dialog.</summary>
    void OpenOtherReceipt(PayingState p)
    {
        var orderId = p.Order.OrderId;
        var loc = p.Order.LocationId;
        _ = ReceiptSendDialog.ShowAsync(this, Session, loc, ct => FindPaidReceiptAsync(orderId, loc, ct));
    }

    /// <summary>Called back when a fiscal-first step settled the payment: the sheet repaints and may move on.</summary>
    void OnPaymentDone() => Dispatcher.BeginInvoke(new Action(() =>
    {
        _ffRefundAsk = null;
        _ffOtherAsk = null;
        Render();
        AutoNextIfDone();
    }));
}
