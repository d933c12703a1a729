using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using Garvora.UI;
using Garvora.UI.Theme;
using StringsP = DravaTra.App.Strings.PosAppStrings;

using Ux = DravaTra.App.Ui.Ux;
namespace DravaTra.App.Screens;

/// <summary>
/// Sheets of <see cref="PosStandaloneSale.DebtRepay"/> and <see cref="PosStandaloneSale.GiftCardSale"/> - standalone flows run while no receipt is open yet.
/// </summary>
public static class StandaloneSaleViews
{
    /// <summary>Mounts notifications from <see cref="PosStandaloneSale"/> in sheets.</summary>
    public static void Attach(PosShell shell, PosStandaloneSale model)
    {
        DebtRepayView? debt = null;
        // A sheet is created on the first non-null state, re-rendered on each later one, and
        // closed on null.
        model.DebtRepay.Changed += ui => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (ui is null)
            {
                // The field is cleared before Close, so a notification raised during closing opens
                // a fresh sheet.
                if (debt is not null) { var w = debt; debt = null; shell.Close(w); }
                return;
            }
            if (debt is null)
            {
                debt = new DebtRepayView(model);
                shell.Open(debt, "debt-repay", SheetPlacement.Right, 520);
            }
            debt.Render(ui);
        }));
        GiftCardSaleView? gc = null;
        model.GiftCardSale.Changed += ui => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (ui is null)
            {
                if (gc is not null) { var w = gc; gc = null; shell.Close(w); }
                return;
            }
            if (gc is null)
            {
                gc = new GiftCardSaleView(model);
                shell.Open(gc, "gc-sale", SheetPlacement.Right, 520);
            }
            gc.Render(ui);
        }));
    }

    /// <summary>Parses the entered amount, accepting both comma and point as the decimal separator.</summary>
    internal static double ParseAmount(string s) => double.TryParse(s.Trim().Replace(',', '.'),
        NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
            ? Math.Round(v, 2, MidpointRounding.AwayFromZero)
            : 0;

    /// <summary>The amount in an editable field — without the «₽» character: the field has its own «₽» next to it.</summary>
    internal static string Plain(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero)
        .ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>Payment method chips: cash / card.</summary>
    internal static UIElement MethodChips(string method, bool enabled, Action<string> pick)
    {
        // Only "cash" and "card" select a chip. Any other method value leaves both unselected.
        var cash = MoneyUx.Target<ToggleButton>(Ux.Chip(StringsP.PosPaymentCash, method == "cash", null, onClick: () => pick("cash")));
        var card = MoneyUx.Target<ToggleButton>(Ux.Chip(StringsP.PosPaymentCard, method == "card", null, onClick: () => pick("card")));
        // Both chips are always enabled or disabled together.
        cash.IsEnabled = card.IsEnabled = enabled;
        cash.Margin = new(0, 0, 8, 0);
        var row = Ux.Row(cash, card);
        row.Margin = new(0, 8, 0, 0);
        return row;
    }

    /// <summary>Error line of a sheet, wrapped in an accessibility group.</summary>
    internal static UIElement Error(string id, string text)
    {
        var line = MoneyUx.ToneLine(text, BannerTone.Error, "Pos.Text.Body", false);
        var g = Ux.Group(id, line, text);
        g.Margin = new(0, 6, 0, 0);
        return g;
    }
}
