using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.FreePrice;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// The FreePrice dialog bodies: open amount and price override. A confirm is allowed when the verdict
/// is ok or asks for a PIN; a refusal is shown in the dialog and keeps it open.
/// </summary>
public sealed partial class OrderTakingView
{
    /// <summary>Reason chips (a second tap on the picked one clears it) and a comment box.</summary>
    private static (UIElement, Func<string?>, TextBox) ReasonPicker(PosFreePriceSettings s, PosFreePriceTexts t, string? code, string prefix, Action changed)
    {
        var holder = new ContentControl();
        // Every tap rebuilds all chips, so only the chip matching the captured code shows as
        // picked.
        void Render()
        {
            var chips = new WrapPanel();
            foreach (var r in s.Reasons)
            {
                var chip = Ux.Chip(t.ReasonLabel(r), code == r, Ux.Id(prefix + "-reason-" + r), () =>
                {
                    // Tapping the picked chip clears the reason; tapping another chip replaces it.
                    code = code == r ? null : r;
                    Render();
                    // This runs after the re-render, so the caller sees the new code if it reads
                    // it.
                    changed();
                });
                chip.Margin = new Thickness(0, 0, 6, 6);
                chips.Children.Add(chip);
            }
            holder.Content = Ux.Group(prefix + "-reason", chips, t.Reason);
        }
        Render();
        var comment = Ux.TextBox("", t.ReasonText, Ux.Id(prefix + "-comment"));
        comment.TextChanged += (_, _) => changed();
        // The getter reads the captured code when it is called, so a confirm sees the latest pick.
        return (holder, () => code, comment);
    }

    /// <summary>Open amount · one money box, quantity, name, reason and comment; with a barcode it sells an unknown code by price. Adds the line on a confirm and returns the PIN approver, if one was asked.</summary>
    private async Task<FreePriceApprover?> ShowOpenAmountDialog(PosFreePriceTexts t, PosFreePriceSettings s, FreePriceOperator op, string lineId, string category, double? prefill = null, string? barcode = null, bool ruMarking = false)
    {
        // The prefix only changes the automation ids, which keeps the two uses of this dialog
        // apart in tests.
        var prefix = barcode is null ? "pos-open-amount" : "pos-unknown-barcode";
        var loc = Location!;
        var refusal = new ContentControl();
        // The prefill is written in invariant form so that ParseAmount reads the same value back.
        var amount = Ux.TextBox(prefill is double a ? PosFreePrice.InvariantAmount(a) : "", t.Amount, Ux.Id(prefix + "-amount"));
        var qty = Ux.TextBox("1", t.Qty, Ux.Id(prefix + "-qty"), 80);
        var name = Ux.TextBox("", t.Name, Ux.Id(prefix + "-name"));
        // Changing the reason or the comment clears an earlier refusal banner.
        var reasons = ReasonPicker(s, t, null, prefix, () => refusal.Content = null);
        GarvoraDialog? dlg = null;
        // Quantity allows digits only, after trimming spaces. Inputs like "-1", "1,000" or an
        // overflowing value become 0, which is passed on to the verdict. A blank name is sent as
        // null.
        OpenAmountInput OpenInput(FreePriceApprover? approver = null) => new(lineId, PosFreePrice.ParseAmount(amount.Text), int.TryParse((qty.Text ?? "").Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var q) ? q : 0, string.IsNullOrWhiteSpace(name.Text) ? null : name.Text, reasons.Item2(), reasons.Item3.Text, approver);
        // A barcode switches the check from an open-amount add to selling the unknown code by
        // price.
        FreePriceVerdict Verdict(FreePriceApprover? approver = null) => barcode is null
            ? PosFreePrice.EvaluateOpenAmountAdd(s, op, Ctl.FreePriceOrderState(), loc.Country, null, OpenInput(approver), null)
            : PosBarcodeUnknown.EvaluateSellByPrice(s, op, Ctl.FreePriceOrderState(), loc.Country, null, OpenInput(approver), barcode, ruMarking);
        void Revalidate()
        {
            refusal.Content = null;
            // Only a non-blank amount is required to enable confirm; all other rules are checked
            // in BeforePrimary.
            if (dlg is not null) dlg.IsPrimaryEnabled = !string.IsNullOrWhiteSpace(amount.Text);
        }
        amount.TextChanged += (_, _) => Revalidate();
        qty.TextChanged += (_, _) => Revalidate();
        dlg = new GarvoraDialog
        {
            Title = barcode is null ? t.OpenAmount : t.UnknownTitle,
            PrimaryText = t.Add,
            PrimaryTestId = Ux.Id(prefix + "-confirm"),
            BeforePrimary = () =>
            {
                var v = Verdict(null);
                // A verdict that needs a PIN still lets the confirm through. A refusal returns
                // false, which keeps the dialog open with the banner.
                if (v.Ok || v.NeedsPin) return true;
                refusal.Content = FreePriceRefusalBanner(v.Refusal, s, "pos-open-amount");
                return false;
            },
            Content = Ux.Column(
                barcode is null
                    ? Ux.Caption(category == "alcohol" ? t.ConfirmAlcoholHint : category == "cigarette" ? t.ConfirmCigaretteHint : t.ConfirmAgeHint)
                    : Ux.Caption($"{t.UnknownReceipt}\n{barcode}"),
                Ux.Labeled(t.OpenAmount, amount),
                Ux.Labeled(t.Qty, qty),
                Ux.Labeled(t.Name, name),
                reasons.Item1,
                Ux.Labeled(t.ReasonText, reasons.Item3),
                refusal),
        };
        var shown = GarvoraDialogs.ShowAsync(this, dlg);
        // Focus is queued on the dispatcher so it runs after ShowAsync has put the box on screen.
        _ = Dispatcher.InvokeAsync(() => amount.Focus());
        if (!await shown) return null;
        // The confirm let a PIN verdict through: the approver is asked for now and the verdict
        // taken again with it. A declined PIN or a refusal adds nothing.
        var v = Verdict(null);
        FreePriceApprover? approver = null;
        if (v.NeedsPin)
        {
            var approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.FreePrice, t.OpenAmount + ": " + amount.Text));
            if (approval is null) return null;
            v = Verdict(approver = new FreePriceApprover(approval.BySub, true));
        }
        if (!v.Ok) { Session.ShowFlash(t.RefusalText(v.Refusal) ?? t.RefusalFeatureOff); return null; }
        Ctl.AddOpenAmountLine(v, v.Name ?? s.OpenAmountName ?? t.DefaultName, v.Comment, PosFreePrice.TaxProfileOf(s));
        return approver;
    }

    /// <summary>Price override · re-prices a line with a reason; the reset button sets the base price back. Returns the PIN approver, if one was asked.</summary>
    private async Task<FreePriceApprover?> ShowPriceOverrideDialog(PosFreePriceTexts t, PosFreePriceSettings s, FreePriceOperator op, string lineId, PriceLineState state)
    {
        var line = Ctl.Ticket!.Lines.FirstOrDefault(l => l.LineId == lineId);
        // No dialog opens when the line is not on the ticket.
        if (line is null) return null;
        // Minor units become a decimal price, for example 1250 becomes 12.50.
        var basePrice = line.BasePriceMinor / 100.0;
        var price = Ux.TextBox(PosFreePrice.InvariantAmount(basePrice), "", Ux.Id("pos-price-override-amount"));
        bool reset = false; ContentControl refusal = new();
        var delta = Ux.Caption("");
        var reasons = ReasonPicker(s, t, null, "pos-price-override", () => refusal.Content = null);
        GarvoraDialog? dlg = null;
        // A reset ignores the typed text and submits the base price.
        PriceOverrideInput OverrideInput(FreePriceApprover? approver = null) => new(lineId, reset ? basePrice : PosFreePrice.ParseAmount(price.Text), reasons.Item2(), reasons.Item3.Text, approver);
        FreePriceVerdict V(FreePriceApprover? approver = null) => PosFreePrice.EvaluatePriceOverrideSet(s, op, Ctl.FreePriceOrderState(), state, OverrideInput(approver), null);
        void Verdict()
        {
            refusal.Content = null;
            var price2 = PosFreePrice.ParseAmount(price.Text);
            // The delta appears only when the price parses, the base price is above zero (so it
            // can be divided), and the difference is at least half a cent. For example, base 10.00
            // typed as 8.00 gives |8 − 10| / 10 × 100 = 20, shown with the Down text.
            delta.Text = double.IsNaN(price2) || basePrice <= 0 || Math.Abs(price2 - basePrice) < 0.005 ? "" :
                PosFreePriceTexts.Fill(price2 < basePrice ? t.Down : t.Up, "pct", PosFreePrice.PercentText(Math.Abs(price2 - basePrice) / basePrice * 100));
            if (dlg is not null) dlg.IsPrimaryEnabled = !double.IsNaN(price2);
        }
        price.TextChanged += (_, _) => Verdict();
        void ResetClick()
        {
            reset = true;
            // The reset flag is set before the verdict so that the base price is evaluated. On a
            // refusal it is cleared, so a later Save uses the typed price again.
            if (dlg is not null && dlg.BeforePrimary?.Invoke() == false) { reset = false; return; }
            // The dialog closes as if it were confirmed.
            dlg?.RequestClose(true);
        }
        dlg = new GarvoraDialog
        {
            Title = t.PriceOverride,
            PrimaryText = t.Apply,
            PrimaryTestId = Ux.Id("pos-price-override-confirm"),
            SecondaryActions = new[] { (t.ResetPrice, "", (Action)ResetClick) },
            BeforePrimary = () => { var v = V(null); if (v.Ok || v.NeedsPin) return true; refusal.Content = FreePriceRefusalBanner(v.Refusal, s, "pos-price-override"); return false; },
            Content = Ux.Column(
                Ux.Caption($"{t.PriceOverrideHint}\n{line.Name.Value}"),
                Ux.Labeled(t.NewPrice, price),
                delta,
                reasons.Item1,
                Ux.Labeled(t.ReasonText, reasons.Item3),
                refusal),
        };
        var shown = GarvoraDialogs.ShowAsync(this, dlg);
        // Select-all lets the first keystroke replace the prefilled base price.
        _ = Dispatcher.InvokeAsync(() => { price.Focus(); price.SelectAll(); });
        if (!await shown) return null;
        // A confirm or a reset let a PIN verdict through: the approver is asked for now and the
        // verdict taken again with it. A declined PIN or a refusal leaves the price as it was.
        var v = V(null);
        ReceiptApproval? approval = null;
        if (v.NeedsPin)
        {
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.FreePrice, t.PriceOverride + ": " + line.Name.Value));
            if (approval is null) return null;
            v = V(new FreePriceApprover(approval.BySub, true));
        }
        if (!v.Ok) { Session.ShowFlash(t.RefusalText(v.Refusal) ?? t.RefusalFeatureOff); return null; }
        var comp = await Ctl.SetLinePriceAsync(v, approval);
        if (!comp.Ok) { CompFlash(comp, t.ChangedToast); return null; }
        return approval is null ? null : new FreePriceApprover(approval.BySub, true);
    }
}
