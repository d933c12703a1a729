/*
 * Opens and closes the debt-repayment and gift-card-sale sheets from the standalone-sale model's
 * change events. It also supplies amount parsing, formatting and small controls shared by those
 * sheets. Each handler in Attach treats a null state as "close", creates its view on the first
 * non-null state and renders every state on the shell dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>
/// Open/close manager for standalone payment flows
/// (<see cref="PosStandaloneSale"/> debt repayment + gift-card sale),
/// plus the small helpers their sheets share. Controls come from <see cref="Ux"/>.
/// </summary>
public static class StandaloneSaleViews
{
    public static void Attach(PosShell shell, PosStandaloneSale model)
    {
        // debt and gc hold the currently open sheet for their flow. Each is cleared before
        // shell.Close so a re-entrant event cannot close the same sheet twice.
        DebtRepayView? debt = null;
        model.DebtRepay.Changed += ui => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (ui is null) { if (debt is not null) { var o = debt; debt = null; shell.Close(o); } return; }
            if (debt is null) { debt = new DebtRepayView(model); shell.Open(debt, "debt-repay", SheetPlacement.Right, 520d); }
            debt.Render(ui);
        }));

        GiftCardSaleView? gc = null;
        model.GiftCardSale.Changed += ui => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (ui is null) { if (gc is not null) { var o = gc; gc = null; shell.Close(o); } return; }
            if (gc is null) { gc = new GiftCardSaleView(model); shell.Open(gc, "gc-sale", SheetPlacement.Right, 520d); }
            gc.Render(ui);
        }));
    }

    /// <summary>"120.50" / "120,5" → 120.5; invalid → 0.</summary>
    internal static double ParseAmount(string s)
    {
        // A comma becomes a dot before invariant parsing, so " 120,456 " parses to 120.456 and
        // rounds to 120.46. Thousands separators are not accepted: "1.234,5" becomes "1.234.5",
        // fails to parse and yields 0.
        var norm = s.Trim().Replace(',', '.');
        return double.TryParse(norm, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : 0d;
    }

    /// <summary>Canonical dot-decimal string ("120.5"), formatted
    /// with InvariantCulture.</summary>
    internal static string Plain(double v) =>
        Math.Round(v, 2, MidpointRounding.AwayFromZero)
            .ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>cash/card chips.</summary>
    internal static UIElement MethodChips(string method, bool enabled, Action<string> pick)
    {
        // Only the chip whose value equals method starts checked. Any value other than "cash" or
        // "card" leaves both unchecked.
        var cash = Ux.Chip(PosAppStrings.PosPaymentCash, method == "cash",
            onChecked: () => pick("cash"));
        var card = Ux.Chip(PosAppStrings.PosPaymentCard, method == "card",
            onChecked: () => pick("card"));
        // Both chips are enabled or disabled together.
        cash.IsEnabled = card.IsEnabled = enabled;
        cash.Margin = new Thickness(0, 0, 8, 0);
        var row = Ux.Row(cash, card);
        row.Margin = new Thickness(0, 8, 0, 0);
        return row;
    }

    /// <summary>Error block: red body text wrapped in a group
    /// carrying the given id.</summary>
    internal static UIElement Error(string id, string text)
    {
        var t = Ux.Text(text, "Garvora.Text.Body",
            Ux.Rgb(0xB91C1C), wrap: true);
        // The error text is also used as the group's accessible label.
        var el = Ux.Group(id, t, text);
        el.Margin = new Thickness(0, 6, 0, 0);
        return el;
    }
}
