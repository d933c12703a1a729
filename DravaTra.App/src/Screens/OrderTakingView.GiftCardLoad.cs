/*
 * Runs the gift-card load dialog. The cashier types or scans a card number, and the shared load
 * model checks it with the server. Only a check that returns a Load or Activate mode reveals the
 * amount box and the payment-method choice, and switches the primary button from checking to
 * confirming the load. Local closures share the dialog state (checkedCard, checking, checkError,
 * amountText, method), and most changes to it end in Render. Render rebuilds the content around
 * the same number and amount boxes. The model's Busy and Result events re-render while the dialog
 * is open, and the scan claim and model hooks are released once the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money.GiftCardLoad;
using Garvora.Scan;
using Garvora.UI.Controls;
using Keyboard = DravaTra.App.Screens.DialogKeyboard;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private async Task OpenGiftCardLoadAsync()
    {
        // The dialog's own location wins over the session's, and with neither the dialog is not
        // opened at all.
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location == null) return;
        var t = GcLoadTexts;
        var model = GcLoad;
        // The model is reset before use; the same reset runs again whenever a checked card is
        // dropped.
        model.Reset();
        var cur = location.Currency ?? Session.CurrencyOf(location.Id);
        (string Number, GiftCardLoadMode Mode)? checkedCard = null;
        var checking = false;
        string? checkError = null;
        var amountText = "";
        var method = "cash";
        var number = Ux.Input(Ux.Id("pos-giftcard-load-number"), t.NumberLabel, "", false, false, 40);
        var amount = Ux.Input(Ux.Id("pos-giftcard-load-amount"), t.AmountLabel, "", false, true, 12);
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        var dialog = new GarvoraDialog { Title = t.Title, ShowSecondary = false };
        Button? checkButton = null;

        // Acts only when a card was checked, so typing before any check neither resets the model
        // nor re-renders.
        void ResetChecked()
        {
            if (checkedCard == null) return;
            checkedCard = null;
            checkError = null;
            model.Reset();
            Render();
        }

        async Task DoCheck()
        {
            // Skips when a card is already checked, a check is running, or the text does not parse
            // as a card identity; card is the parsed number.
            if (checkedCard != null || checking || GiftCardLoadRule.TryIdentity(number.Text) is not (var card, _)) return;
            checking = true;
            checkError = null;
            Render();
            // Snapshot of the typed text, compared after each await to tell whether the cashier
            // edited the number meanwhile.
            var read = number.Text;
            // The finally clears checking and renders even when a result is dropped, then starts a
            // fresh check if the text changed; because checking is false again, that call passes
            // the guard.
            try
            {
                var mode = await model.CheckAsync(location.Id, card, Session.Life);
                // A number changed during the check gets its own check below.
                if (number.Text != read) return;
                // Any mode other than Load or Activate leaves the card unchecked, and the mode's
                // error becomes the warning shown under the form.
                checkedCard = mode.Value is GiftCardLoadMode.Load or GiftCardLoadMode.Activate ? (card, mode.Value) : null;
                if (checkedCard == null) checkError = PosGiftCardLoadMessages.CheckText(t, mode.Error);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // A failure other than cancellation is shown as a check error, unless the number
                // was edited during the check.
                if (number.Text != read) return;
                checkedCard = null;
                checkError = PosGiftCardLoadMessages.CheckText(t, e.Message);
            }
            finally { checking = false; Render(); if (number.Text != read) _ = DoCheck(); }
        }

        void OnNumber(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Reacts only when the scanner's active input is this box and the key is a scan
            // boundary; the key is marked handled so no other handler acts on it.
            if (_shell.Scans.ActiveInput != number || !Keyboard.IsScanBoundary(e.Key)) return;
            e.Handled = true;
            DoCheck();
        }
        number.KeyDown += OnNumber;

        void OnNumberChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the number back to the checked value keeps the check. With no checked card
            // the comparison is against the empty string, and ResetChecked returns at once.
            if (number.Text.Trim() != (checkedCard?.Number ?? ""))
                ResetChecked();
        }
        number.TextChanged += OnNumberChanged;

        void OnAmountChanged(object sender, TextChangedEventArgs e)
        {
            // The trimmed amount is kept for BeforePrimary and Render.
            amountText = amount.Text.Trim();
            // Only the confirm button follows the amount; a render here would move the focused box.
            dialog.PrimaryEnabled = !model.Busy.Value && IsPositiveLoadAmount(amountText);
        }
        amount.TextChanged += OnAmountChanged;

        // Always returns false, so the primary button never closes the dialog. Before a check it
        // starts one if the number parses; after a check it parses the amount into minor units and
        // starts ConfirmAsync without awaiting, with the outcome arriving through the Busy and
        // Result events.
        bool BeforePrimary()
        {
            if (checkedCard == null)
            {
                if (!checking && GiftCardLoadRule.TryIdentity(number.Text) != null) DoCheck();
                return false;
            }
            if (model.Busy.Value) return false;
            if (!GiftCardLoadRule.TryAmount(amountText, out var minor))
            {
                // An unparsable amount is reported through the model's result, whose Changed event
                // re-renders the dialog.
                model.Result.Raise(new GiftCardLoadResultView(false, false, t.ErrorAmount));
                return false;
            }
            // A location with no business type is sent as "restaurant".
            _ = model.ConfirmAsync(location.Id, checkedCard.Value.Number, minor, method,
                location.BusinessType ?? "restaurant", Session.Life);
            return false;
        }
        dialog.BeforePrimary = BeforePrimary;

        // Render runs first, then the button state is set from the event's busy value; while busy
        // or checking the button stays enabled, otherwise it follows the same rule as Render.
        void OnBusy(bool busy)
        {
            if (dialog.IsOpen)
            {
                Render();
                dialog.PrimaryIsBusy = busy;
                dialog.PrimaryEnabled = busy || checking || (checkedCard == null
                    ? GiftCardLoadRule.TryIdentity(number.Text) != null
                    : IsPositiveLoadAmount(amountText) && !model.Busy.Value);
            }
        }

        void OnResult(GiftCardLoadResultView result)
        {
            if (dialog.IsOpen) Render();
        }

        var cardsZone = Ux.Id("pos-keyboard-scan-cards");
        // A scan that is not a card identity either flags the form box it landed in or, when it
        // came from an element tagged with the cards zone, swaps this dialog for the balance
        // dialog. A valid scan fills the number and clears the amount.
        void OnScan(ScanEvent ev)
        {
            if (!dialog.IsOpen) return;
            var identity = GiftCardLoadRule.TryIdentity(ev.Text ?? "");
            var field = ev.Target is TextBox box && Keyboard.IsDescendant(dialog.Form, box) ? box : null;
            if (identity == null)
            {
                if (field != null)
                {
                    field.SelectAll();
                    field.Focus();
                    model.Result.Raise(new GiftCardLoadResultView(false, false, PosGiftCardLoadMessages.CheckText(t, LockerCardTexts.For(Session.Locale).InvalidNumber)));
                    return;
                }
                if (ev.Target is FrameworkElement { Tag: string tag } && tag.StartsWith(cardsZone + ":"))
                {
                    dialog.IsOpen = false;
                    _ = OpenGiftCardBalanceAsync();
                }
                return;
            }
            // A valid scan that did not land in a box of the form moves focus to the amount box.
            field = field ?? (checkedCard is { } card && identity.Value.Number == card.Number &&
                ev.Target is TextBox box2 && Keyboard.IsDescendant(dialog.Form, box2) ? box2 : amount);
            // Setting the number fires OnNumberChanged, which drops the check when the scanned
            // number differs from the checked one.
            number.Text = identity.Value.Number;
            amount.Text = "";
            field.Focus();
            // A check is started here only when no card is checked and focus went to the number
            // box.
            if (checkedCard == null && field == number) _ = DoCheck();
        }

        void Render()
        {
            dialog.BeforePrimary = BeforePrimary;
            // The balance line is left out while a check error is shown.
            var balance = PosGiftCardLoadMessages.BalanceText(t, checkedCard?.Mode, null, cur, checkError == null ? model.CardBalance(checkedCard?.Number ?? "") : null);
            var confirm = PosGiftCardLoadMessages.ConfirmText(t, checkedCard?.Mode, null, FormatMoney(model.Amount.Value, cur));
            // The payment-method picker appears only after a successful check; picking one stores
            // it and re-renders.
            dialog.Secondary = checkedCard == null ? null : Ux.Methods(t.MethodLabel,
                [("cash", t.MethodCash), ("card", t.MethodCard)],
                method, m => { method = m; Render(); });
            checkButton = Ux.Secondary(t.Check, () => _ = DoCheck());
            checkButton.Margin = new Thickness(0, 22, 12, 0);
            // The Check button is enabled only while no card is checked, no check is running and
            // the number parses.
            checkButton.IsEnabled = checkedCard == null && !checking && GiftCardLoadRule.TryIdentity(number.Text) != null;
            checkButton.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, t.Check);
            var state = new ContentControl
            {
                Content = Ux.Column([
                    balance == null ? null : Ux.Body(balance) as UIElement,
                    confirm == null ? null : Ux.Body(confirm),
                    checkError == null ? null : Ux.Body(checkError, UxTone.Warning),
                    model.Error == null ? null : Ux.Body(model.Error, UxTone.Warning),
                    GiftCardLoadMessages.MoneyError(t, model.Result.Value?.Error) is { } result ? Ux.Body(result, UxTone.Warning) : null,
                    model.OutcomeText == null ? null : Ux.Body(model.OutcomeText, UxTone.Cashier),
                    new StackPanel { Children = { Ux.Body(method == "card" ? t.Card : t.Cash) } },
                    model.Banner != null ? Ux.Banner(model.Banner, BannerTone.Info) : model.Progress != null ? Ux.Body(model.Progress) : null,
                ]),
                Margin = new Thickness(0, 12, 0, 0),
            };
            // The number and amount boxes are reused, so the previous column lets go of them first.
            if (host.Content is Panel old) old.Children.Clear();
            host.Content = Ux.Column([Ux.Body(t.Help), checkButton, number, amount, state]);
            // The amount box stays collapsed until a card is checked.
            amount.Visibility = checkedCard == null ? Visibility.Collapsed : Visibility.Visible;
            // The primary button is hidden while the model is busy and once the model has outcome
            // text.
            dialog.ShowPrimary = model.OutcomeText == null && !model.Busy.Value;
            dialog.PrimaryEnabled = !model.Busy.Value && (checkedCard == null ? !checking && GiftCardLoadRule.TryIdentity(number.Text) != null : IsPositiveLoadAmount(amountText));
            dialog.PrimaryIsBusy = model.Busy.Value;
            dialog.PrimaryText = checkedCard == null ? t.Apply : t.Confirm;
            // The secondary button reads Done once the result is marked done, and Cancel
            // otherwise.
            dialog.SecondaryText = model.Result.Value?.Done == true ? t.Done : t.Cancel;
            // Before a check the secondary button is the default, so an Enter keystroke does not
            // act as Apply.
            dialog.DefaultButton = checkedCard == null ? DialogDefaultButton.Secondary : DialogDefaultButton.Primary;
        }

        model.Busy.Changed += OnBusy;
        model.Result.Changed += OnResult;
        // Retry prompts from the model are queued onto this dialog; the hook is cleared in the
        // finally.
        model.AskRetry = (message, action, outcome, cancel) =>
            Ux.QueueRetryAsync(dialog, message, action, outcome, cancel);
        // Scans go to OnScan for as long as the claim is held.
        var scan = _shell.Scans.Claim(OnScan);
        try
        {
            Render();

            dialog.Content = Scrolled(host, 520);
            // Awaiting the dialog keeps the hooks and the scan claim alive until it closes.
            await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-giftcard-load-modal"));
        }
        finally
        {
            // Unhooking stops the shared model from re-rendering or prompting through a closed
            // dialog.
            scan.Dispose();
            model.Busy.Changed -= OnBusy;
            model.Result.Changed -= OnResult;
            model.AskRetry = null;
        }
    }
}
