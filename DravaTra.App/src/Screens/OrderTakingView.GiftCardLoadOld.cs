/*
 * Builds a gift-card load dialog whose body is rebuilt from closure state by Refresh each time
 * anything changes. That state is the checked card, the check error, the checking flag, the amount
 * text and the payment method. CheckAsync normalizes and looks up a number, and a sequence counter
 * throws away answers that arrive after the number was edited or checked again. Confirm passes the
 * checked card, amount and method to the model's SubmitAsync and keeps the dialog open. The
 * model's Busy and Result changes trigger Refresh. Once a result exists, the body shows it and the
 * primary button closes the dialog.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Scan;
using Garvora.Scan;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Gift-card load dialog: number with an inline Check button, the card's state, then amount (with quick
/// picks), payment method, summary and confirm. A card scan while the dialog is open overwrites the number
/// and checks it. Confirm is disabled until a checked card and an amount are there.
/// </summary>
public sealed partial class OrderTakingView
{
    private void ShowLoadDialog(PosGiftCardLoadModel model)
    {
        var t = Loc.GiftCardLoadTexts;
        var cur = Cur;
        var location = Location!;
        var amountText = "";
        var method = "cash";
        (string Number, GiftCardLoadMode Mode)? checkedCard = null;
        string? checkError = null;
        var checking = false;
        // Every check and every edit increments this counter; a lookup applies its answer only if
        // the value it captured is still current.
        var checkSeq = 0;
        Button? checkButton = null;
        var host = new ContentControl();
        var amount = Ux.TextBox("", t.AmountPlaceholder, Ux.Id("pos-giftcard-load-amount"), 160);
        var number = Ux.TextBox("", t.NumberPlaceholder, Ux.Id("pos-giftcard-load-number"));
        // Refresh reads dialog, so it may only run once the dialog is assigned below.
        GarvoraDialog dialog = null!;

        double Amount() => PosGiftCardLoad.Amount(amountText);

        void Refresh()
        {
            host.Content = Body();
            var done = model.Result.Value;
            var mode = checkedCard?.Mode;
            // Before a result exists, the text is the Load or Activate template with the formatted
            // amount filled in; afterwards it is the close text.
            dialog.PrimaryText = done is not null ? t.DoneClose : PosGiftCardLoadTexts.Fill(mode is GiftCardLoadMode.Load ? t.ConfirmLoad : t.ConfirmActivate, "amount", Ux.Price(Amount(), cur));
            dialog.PrimaryTestId = Ux.Id(done is not null ? "pos-giftcard-load-done" : "pos-giftcard-load-confirm");
            // Confirm is enabled for a finished result, or for a checked mode with a non-null
            // Kind, a positive amount and an idle model.
            dialog.IsPrimaryEnabled = done is not null || mode is not null && mode.Kind is not null && Amount() > 0 && !model.Busy.Value;
        }

        async Task CheckAsync(string raw)
        {
            var code = PosGiftCardLoad.Normalize(raw);
            if (code.Length == 0) return;
            var seq = ++checkSeq;
            // An invalid number still increments the counter, so any lookup still running is
            // discarded.
            if (!PosGiftCardLoad.IsCardNumber(code)) { checking = false; checkError = t.BlockedInvalid; Refresh(); return; }
            // The old card is cleared first, which keeps Confirm disabled for as long as the
            // lookup runs.
            checking = true; checkedCard = null; checkError = null; Refresh();
            try
            {
                var mode = await Session.Controller.GiftCardLoadLookupAsync(location.Id, code, Session.Life);
                // The number changed or a newer check began while this one was awaited, so it
                // returns and the finally block skips the redraw too.
                if (seq != checkSeq) return;
                checkedCard = (code, mode);
                // The focus is queued, so it runs after the finally block's Refresh has put the
                // amount box back into the new body.
                if (mode.Kind is not null) _ = Dispatcher.InvokeAsync(() => amount.Focus());
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Session.Log.Warn("giftcard-load", "lookup", ex);
                if (seq != checkSeq) return;
                checkError = Loc.GcFailed;
            }
            finally
            {
                if (seq == checkSeq)
                {
                    checking = false;
                    Refresh();
                }
            }
        }

        UIElement Body()
        {
            var panel = Ux.Column(ArrangeDragSlop);
            var done = model.Result.Value;
            if (done is not null)
            {
                var icon = Ux.Text("🎁", "Garvora.Text.Title", null, false, true);
                icon.HorizontalAlignment = HorizontalAlignment.Center;
                panel.Children.Add(icon);
                var doneText = PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(done.Kind == "load" ? t.DoneLoad : t.DoneActivate, "last4", done.Last4), "balance", Ux.Price(done.BalanceMinor / 100.0, cur));
                panel.Children.Add(Ux.Group(Ux.Id("pos-giftcard-load-result"), Ux.Text(doneText, "Garvora.Text.Body", null, true, true), doneText));
                if (done.Duplicate) panel.Children.Add(Ux.Banner(t.DoneDuplicate, BannerTone.Warning, null));
                return panel;
            }
            // The number and amount boxes are reused across rebuilds so their text survives. Each
            // box is detached from its old panel first, because a WPF element can have only one
            // logical parent.
            if (number.Parent is Panel numberParent) numberParent.Children.Remove(number);
            var row = new DockPanel { LastChildFill = true };
            // checkButton always points at the newest button, so the TextChanged handler can
            // enable or disable it.
            var check = checkButton = Ux.Button(checking ? t.Checking : t.Check, Ux.Id("pos-giftcard-load-check"), () => _ = CheckAsync(number.Text ?? ""), ButtonKind.Normal, !checking && !string.IsNullOrWhiteSpace(number.Text));
            check.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(check, Dock.Right);
            row.Children.Add(check);
            row.Children.Add(number);
            panel.Children.Add(Ux.Labeled(t.NumberLabel, row));
            var hint = Ux.Caption(t.NumberHint);
            hint.TextWrapping = TextWrapping.Wrap;
            panel.Children.Add(hint);
            if (checkError is not null) panel.Children.Add(Ux.Banner(checkError, BannerTone.Error, Ux.Id("pos-giftcard-load-error")));
            if (checkedCard is not { } card) return panel;
            var state = card.Mode switch
            {
                GiftCardLoadMode.Load load => PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(t.StateLoad, "last4", load.Last4), "balance", Ux.Price(load.BalanceMinor / 100.0, cur)),
                GiftCardLoadMode.Activate activate => activate.InPool ? t.StateNewPool : t.StateNew,
                GiftCardLoadMode.Blocked blocked => PosGiftCardLoad.BlockedText(t, blocked.Reason),
                _ => "",
            };
            panel.Children.Add(Ux.Banner(state, card.Mode is GiftCardLoadMode.Blocked ? BannerTone.Error : BannerTone.Info, Ux.Id("pos-giftcard-load-state")));
            // A mode without a Kind shows only its state banner and offers no amount.
            if (card.Mode.Kind is null) return panel;
            if (amount.Parent is Panel amountParent) amountParent.Children.Remove(amount);
            panel.Children.Add(Ux.Labeled(t.AmountLabel, amount));
            // A chip shows as picked when the amount equals its value. A tap writes invariant
            // text, which fires amount.TextChanged and so triggers Refresh.
            var quick = PosGiftCardLoad.Quick
                .Select<int, UIElement>(v => Ux.Chip(Ux.Price(v, cur), Amount() == v, Ux.Id($"pos-giftcard-load-quick-{v}"), () => amount.Text = v.ToString(CultureInfo.InvariantCulture)))
                .ToArray();
            panel.Children.Add(Ux.Wrap(quick));
            panel.Children.Add(Ux.Wrap(new UIElement[]
            {
                Ux.Chip("💵 " + t.MethodCash, method == "cash", Ux.Id("pos-giftcard-load-cash"), () => { method = "cash"; Refresh(); }),
                Ux.Chip("💳 " + t.MethodCard, method == "card", Ux.Id("pos-giftcard-load-card"), () => { method = "card"; Refresh(); }),
            }));
            if (Amount() > 0)
            {
                // The nested Fill calls replace the card, amount and method placeholders in turn.
                // The card number is shown masked.
                var summary = PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(card.Mode.Kind == "load" ? t.SummaryLoad : t.SummaryActivate, "card", PosGiftCardLoad.Mask(card.Number)), "amount", Ux.Price(Amount(), cur)), "method", method == "cash" ? t.MethodCash : t.MethodCard);
                var caption = Ux.Caption(summary);
                caption.TextWrapping = TextWrapping.Wrap;
                panel.Children.Add(Ux.Group(Ux.Id("pos-giftcard-load-summary"), caption, summary));
            }
            return panel;
        }

        number.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            _ = CheckAsync(number.Text ?? "");
        };
        // Editing the number drops the earlier check, so a stale state cannot be confirmed.
        number.TextChanged += (_, _) =>
        {
            var wasChecking = checking;
            checkSeq++;
            checking = false;
            if (checkButton is not null) checkButton.IsEnabled = !checking && !string.IsNullOrWhiteSpace(number.Text);
            // If no check was running and nothing was shown, there is nothing stale to clear, so
            // no rebuild is done.
            if (!wasChecking && checkedCard is null && checkError is null) return;
            checkedCard = null;
            checkError = null;
            Refresh();
            // The rebuild re-parents the box, so focus and the caret end are set again.
            number.Focus();
            number.CaretIndex = (number.Text ?? "").Length;
        };
        amount.TextChanged += (_, _) =>
        {
            amountText = amount.Text ?? "";
            Refresh();
            amount.Focus();
            // Refresh has just moved the amount box, so focus and the caret go back to the end of
            // the text.
            amount.CaretIndex = amountText.Length;
        };
        dialog = new GarvoraDialog
        {
            Title = t.LoadTitle,
            Content = host,
            BeforePrimary = () =>
            {
                // With a result in place, returning true lets the primary button close the dialog.
                if (model.Result.Value is not null) return true;
                if (checkedCard is { } card && card.Mode?.Kind is { } kind && !model.Busy.Value)
                    _ = model.SubmitAsync(kind, card.Number, Amount(), method);
                // The submit runs in the background and the dialog stays open; its end arrives
                // through Result.Changed. The Busy check stops a second submit.
                return false;
            },
        };
        // Model changes are posted to the dialog's dispatcher before Refresh touches any controls.
        model.Busy.Changed += _ => Dispatcher.BeginInvoke(new Action(() => Refresh()));
        model.Result.Changed += _ => Dispatcher.BeginInvoke(new Action(() => Refresh()));
        // The model asks whether to retry through this two-button dialog and gets back the
        // ShowAsync task.
        model.AskRetry = (title, message, ok, close) => GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
            PrimaryText = ok,
            SecondaryText = close,
            PrimaryTestId = Ux.Id("pos-giftcard-load-retry"),
        });
        DialogScanHandler = e => Dispatcher.BeginInvoke(new Action(() =>
        {
            if (model.Result.Value is not null) return;
            // Setting Text fires TextChanged, which drops any earlier check before the new check
            // starts.
            number.Text = PosScanInput.CodeOf(e, null);
            _ = CheckAsync(number.Text);
        }));
        // The first Refresh builds the body and the button state before the dialog is shown.
        Refresh();
        _ = GarvoraDialogs.ShowAsync(this, dialog);
    }
}
