/*
 * Runs a live gift-card balance check in a dialog on the order-taking screen. The typed number is
 * normalized, refused at once if it is not in card-number form, and otherwise looked up through
 * the session controller. The Check button and the Enter key both start the same lookup. A local
 * `checking` flag, together with the button's enabled state, keeps to one lookup at a time. Each
 * outcome replaces the single result slot with a balance box or a banner.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Support;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Service.FeatureCommands;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>The cashier's order-taking screen.</summary>
public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Gift-card balance check. A check is a live read each time; a number that is not a card number
    /// is refused before the lookup.
    /// </summary>
    private void ShowBalanceDialog()
    {
        var t = Loc;
        var tl = Loc.GiftCardLoadTexts;
        var location = Location!;
        var cur = Cur;
        var checking = false;
        var number = Ux.TextBox("", tl.NumberPlaceholder, Ux.Id("pos-giftcard-balance-number"));
        var result = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
        Button? check = null;
        check = Ux.Button(t.GcCheck, Ux.Id("pos-giftcard-balance-check"), () => _ = RunBalanceAsync(), ButtonKind.Normal, false);
        number.TextChanged += (_, _) =>
        {
            // Check stays off while a lookup runs or the box is blank; the finally block below
            // restores the same rule when the lookup ends.
            if (check is not null) check.IsEnabled = !checking && !string.IsNullOrWhiteSpace(number.Text);
        };
        number.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            // Marking Enter handled stops the key there, so it only starts a check.
            e.Handled = true; _ = RunBalanceAsync();
        };
        var dialog = new GarvoraDialog
        {
            Title = tl.RootTitle,
            Content = Ux.Column(new UIElement[] { Ux.Caption(tl.RootHint), number, check, result }),
            SecondaryText = tl.DoneClose,
        };
        // The dialog is not awaited; the handlers above keep working until it is closed.
        _ = GarvoraDialogs.ShowAsync(this, dialog);

        async Task RunBalanceAsync()
        {
            var code = PosGiftCardLoad.Normalize(number.Text);
            // A second Enter or tap during a lookup is dropped, and a blank code leaves the
            // previous result on screen.
            if (checking || code.Length == 0) return;
            if (!PosGiftCardLoad.IsCardNumber(code)) { result.Content = Ux.Banner(tl.BlockedInvalid, BannerTone.Error, Ux.Id("pos-giftcard-balance-blocked")); return; }
            checking = true;
            if (check is not null) { check.IsEnabled = false; check.Content = "…"; }
            try
            {
                var mode = await Session.Controller.GiftCardLoadLookupAsync(location.Id, code, Session.Life);
                result.Content = PosFeatureCommands.Balance(mode, code, tl) switch
                {
                    PosFeatureCommands.BalanceOutcome.Ok ok => BalanceBox(t, ok, cur),
                    PosFeatureCommands.BalanceOutcome.No no => Ux.Banner(no.Text, BannerTone.Error, Ux.Id("pos-giftcard-balance-blocked")),
                    _ => null,
                };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Session.Log.Warn("giftcard-balance", "lookup", ex);
                result.Content = Ux.Banner(t.GcFailed, BannerTone.Error, Ux.Id("pos-giftcard-balance-failed"));
            }
            finally
            {
                checking = false;
                // Cancellation is not caught here, but this still resets the button.
                if (check is not null) { check.Content = t.GcCheck; check.IsEnabled = !string.IsNullOrWhiteSpace(number.Text); }
            }
        }
    }
}
