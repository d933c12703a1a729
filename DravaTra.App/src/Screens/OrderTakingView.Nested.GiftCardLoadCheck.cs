using System.Windows.Controls;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The gift-card load check: the number, the looked-up card state and the amount box.</summary>
    private sealed partial class GiftCardLoadCheck
    {
        public OrderTakingView view = null!;
        public PosGiftCardLoadModel model = null!;
        public PosGiftCardLoadTexts t = null!;
        public LocationInfo location = null!;
        public string cur = "";
        public TextBox number = null!;
        public TextBox amount = null!;
        public ContentControl host = null!;
        public (string Number, GiftCardLoadMode Mode)? checkedCard;
        public string? checkError;
        public bool checking;

        /// <summary>Redraws the check: number, a running check, its error, the card state and, for a
        /// card that takes a load or activation, the amount box.</summary>
        internal void Render()
        {
            var panel = Ux.Column(ArrangeDragSlop);
            // The boxes are reused, so they leave the old panel first to keep their text.
            if (number.Parent is Panel numberParent) numberParent.Children.Remove(number);
            panel.Children.Add(Ux.Labeled(t.NumberLabel, number));
            if (checking) panel.Children.Add(Ux.Caption(t.Checking));
            if (checkError is not null) panel.Children.Add(Ux.Banner(checkError, BannerTone.Error, Ux.Id("pos-giftcard-load-error")));
            if (checkedCard is { } card)
            {
                var state = card.Mode switch
                {
                    GiftCardLoadMode.Load load => PosGiftCardLoadTexts.Fill(PosGiftCardLoadTexts.Fill(t.StateLoad, "last4", load.Last4), "balance", Ux.Price(load.BalanceMinor / 100.0, cur)),
                    GiftCardLoadMode.Activate activate => activate.InPool ? t.StateNewPool : t.StateNew,
                    GiftCardLoadMode.Blocked blocked => PosGiftCardLoad.BlockedText(t, blocked.Reason),
                    _ => "",
                };
                panel.Children.Add(Ux.Banner(state, card.Mode is GiftCardLoadMode.Blocked ? BannerTone.Error : BannerTone.Info, Ux.Id("pos-giftcard-load-state")));
                if (card.Mode.Kind is not null)
                {
                    if (amount.Parent is Panel amountParent) amountParent.Children.Remove(amount);
                    panel.Children.Add(Ux.Labeled(t.AmountLabel, amount));
                }
            }
            host.Content = panel;
        }

        /// <summary>Starts a check of the typed or scanned number without waiting for it.</summary>
        internal void StartCheck(string raw) => _ = checkAsync(raw);
    }
}
