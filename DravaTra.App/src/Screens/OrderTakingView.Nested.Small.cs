using System.Windows;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Service.FeatureCommands;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private sealed partial class KitchenPrintCheck
    {
        public OrderTakingView view = null!;
        public string orderId = "";
        public PosKitchenTexts t = null!;
    }

    private partial class CancelReasonPicker
    {
        /// <summary>A reason chip: picking it fills the reason box, hides the error and redraws the chips.</summary>
        private (string, bool, Action) ToChip(string label) => (label, label == picked, () =>
        {
            // picked is set before the text, so the text change sees it equal to picked.
            picked = label;
            reason.Text = label;
            error.Visibility = Visibility.Collapsed;
            RenderChips();
        });
    }

    /// <summary>The cancel reason prompt: the chips, the reason box and its error.</summary>
    private sealed partial class ReasonPrompt : CancelReasonPicker
    {
        private void SyncOptions() => RenderChips();
    }

    private sealed partial class GiftCardCheck
    {
        /// <summary>Looks the typed number up and shows the card's balance or why it has none.</summary>
        internal async Task CheckAsync()
        {
            var code = PosGiftCardLoad.Normalize(number.Text);
            // A check already running or a blank number starts nothing.
            if (checking || code.Length == 0) return;
            // A malformed number gets a banner and never reaches the lookup.
            if (!PosGiftCardLoad.IsCardNumber(code))
            {
                result.Content = Ux.Banner(tl.BlockedInvalid, BannerTone.Error, Ux.Id("pos-giftcard-balance-blocked"));
                return;
            }
            checking = true;
            check.IsEnabled = false;
            check.Content = "…";
            try
            {
                var mode = await view.Session.Controller.GiftCardLoadLookupAsync(location.Id, code, view.Session.Life);
                result.Content = PosFeatureCommands.Balance(mode, code, tl) switch
                {
                    PosFeatureCommands.BalanceOutcome.Ok ok => BalanceBox(t, ok, cur),
                    PosFeatureCommands.BalanceOutcome.No no => Ux.Banner(no.Text, BannerTone.Error, Ux.Id("pos-giftcard-balance-blocked")),
                    _ => null,
                };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                view.Session.Log.Warn("giftcard-balance", "lookup", ex);
                result.Content = Ux.Banner(t.GcFailed, BannerTone.Error, Ux.Id("pos-giftcard-balance-failed"));
            }
            finally
            {
                checking = false;
                // The number may have been edited during the lookup, so the button follows its text.
                check.Content = t.GcCheck;
                check.IsEnabled = !string.IsNullOrWhiteSpace(number.Text);
            }
        }
    }
}
