using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Ui;
using DravaTra.Money.GiftCardLoad;
using DravaTra.Money.Membership;
using Garvora.Orders.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Preset reasons as chips over a reason box: a tap puts the reason into the box, then runs
    /// <paramref name="picked"/> and <paramref name="validate"/>; the chip matching the box's text shows checked.
    /// </summary>
    private static UIElement ReasonChips(IReadOnlyList<string> reasons, TextBox box, Action picked, Action validate)
    {
        var chips = new List<(ToggleButton Chip, string Reason)>();
        void Sync()
        {
            foreach (var (chip, reason) in chips) chip.IsChecked = box.Text.Trim() == reason;
        }
        for (var i = 0; i < reasons.Count; i++)
        {
            var reason = reasons[i];
            var chip = Ux.Chip(reason, box.Text.Trim() == reason, Ux.Id("pos-reason-chip-" + i.ToString(CultureInfo.InvariantCulture)), () =>
            {
                box.Text = reason;
                box.CaretIndex = reason.Length;
                picked();
                validate();
                Sync();
            });
            chip.Margin = new Thickness(0, 0, 6, 6);
            chips.Add((chip, reason));
        }
        // Typing keeps the checked chip in step with the box.
        box.TextChanged += (_, _) => Sync();
        return Ux.Wrap([.. chips.Select(c => (UIElement)c.Chip)]);
    }

    /// <summary>
    /// Preset options as chips, the picked one checked. Left/Up picks <paramref name="back"/> (the option before the
    /// picked one, wrapping), Right/Down the one after it; a tap picks that chip.
    /// </summary>
    private static UIElement BuildChips(IReadOnlyList<string> options, string idPrefix, int back, string picked,
        Action<PosChoiceItem> pick)
    {
        PosChoiceItem Item(int i) => new(options[i], options[i], Ux.Id($"{idPrefix}-{i.ToString(CultureInfo.InvariantCulture)}"),
            options[i] == picked);
        var row = Ux.Wrap([.. Enumerable.Range(0, options.Count).Select(i =>
        {
            var item = Item(i);
            var chip = Ux.Chip(item.Label, item.Selected, item.TestId, () => pick(item));
            chip.Margin = new Thickness(0, 0, 6, 6);
            return (UIElement)chip;
        })]);
        var next = TakingOptions.Offset(options, TakingOptions.Index(options, picked), 1);
        row.PreviewKeyDown += (_, e) =>
        {
            var to = e.Key is Key.Left or Key.Up ? back : e.Key is Key.Right or Key.Down ? next : -1;
            if (to < 0) return;
            e.Handled = true;
            pick(Item(to));
        };
        return row;
    }

    /// <summary>The cash / card pick of a layaway deposit or payment; the chips redraw on every tap.</summary>
    private UIElement LayawayMethod(string cashId, string cardId, Func<string> get, Action<string> set)
    {
        var chips = new PayMethodChips
        {
            host = new ContentControl { IsTabStop = false, Focusable = false },
            t = Lay.T,
            get = get,
            set = set,
            cashId = cashId,
            cardId = cardId,
        };
        chips.Render();
        return chips.host;
    }

    /// <summary>
    /// The membership sale's cash + card split: the card's share under the cash field while the split reads; the
    /// error once a confirm was tried with a split that does not.
    /// </summary>
    private static void ShowSplit(PosMembershipSaleTexts t, FrameworkElement splitBox, TextBlock splitRest,
        TextBlock splitError, bool tried, PosMembershipSale.Pay? split)
    {
        splitBox.Visibility = Visibility.Visible;
        var card = split is { CashMinor: > 0, CardMinor: > 0 } s ? s.CardMinor : 0;
        splitRest.Text = card > 0
            ? DravaTra.Money.MoneyTexts.Fill(t.SplitCardRest, "amount",
                PosMembershipSale.Major(card).ToString("0.00", CultureInfo.CurrentCulture))
            : "";
        splitRest.Visibility = card > 0 ? Visibility.Visible : Visibility.Collapsed;
        splitError.Visibility = tried && split is null ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>A load amount that reads as money above zero.</summary>
    private static bool IsPositiveLoadAmount(string text) => GiftCardLoadRule.TryAmount(text, out var minor) && minor > 0;

    /// <summary>An amount with the currency, as the screen writes prices.</summary>
    private static string FormatMoney(double amount, string currency) => Ux.Price(amount, currency);
}
