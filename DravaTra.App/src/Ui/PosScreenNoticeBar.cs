/*
 * Builds the cashier-facing row for the customer screen's current notice, or returns null when
 * there is none. A Mirrored notice gets a warning banner with Extend and Not now actions. Any
 * other notice gets an info banner that shows the customer monitor's number, with Swap, Turn off
 * and close actions. If Extend fails, the row's contents are swapped for a single warning banner.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.Display;
using Garvora.UI.Strings;

namespace DravaTra.App.Ui;

/// <summary>The customer-screen notice strip shown to the cashier: a banner with its actions
/// docked on the right.</summary>
internal static class PosScreenNoticeBar {
    /// <summary>The notice row for <paramref name="screen"/>'s current notice, or null when there
    /// is none.</summary>
    public static UIElement? Build(PosCustomerScreen screen) {
        UIElement banner;
        var notice = screen.Notice;
        if (notice == CustomerScreenNotice.None) return null;
        var row = new DockPanel { Margin = new Thickness(12, 8, 12, 4) };
        var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        if (notice == CustomerScreenNotice.Mirrored) {
            banner = Ux.Banner(PosAppStrings.WinCustomerScreenMirrored, BannerTone.Warning, "pos-screen-notice");
            actions.Children.Add(Gap(Ux.Button(PosAppStrings.WinCustomerScreenExtend, "pos-screen-notice-extend", () => {
                // When Extend reports failure, the banner and all action buttons are removed,
                // leaving only the failure hint in the row.
                if (!screen.Extend()) Strip(row, banner, PosAppStrings.WinCustomerScreenExtendFailed);
            }, ButtonKind.Primary, true)));
            actions.Children.Add(Gap(Ux.Button(PosAppStrings.WinCustomerScreenNotNow, "pos-screen-notice-close",
                screen.DismissNotice, ButtonKind.Normal, true)));
        } else {
            var monitors = screen.Monitors().Item1;
            var customer = screen.Status.Item1;
            // With no customer monitor in Status, the banner shows 0 instead of calling
            // CustomerScreen.Number.
            var number = customer is not null ? CustomerScreen.Number(monitors, customer) : 0;
            banner = Ux.Banner(PosAppStrings.WinCustomerScreenFirstShown(number.ToString(CultureInfo.InvariantCulture)),
                BannerTone.Info, "pos-screen-notice");
            actions.Children.Add(Gap(Ux.Button(PosAppStrings.WinCustomerScreenSwap, "pos-screen-notice-swap",
                () => screen.SwapMonitors(), ButtonKind.Primary, true)));
            actions.Children.Add(Gap(Ux.Button(PosAppStrings.WinCustomerScreenTurnOff, "pos-screen-notice-off",
                screen.TurnOff, ButtonKind.Normal, true)));
            actions.Children.Add(Gap(Ux.IconButton("\uE711", UiStrings.Close, "pos-screen-notice-close",
                screen.DismissNotice)));
        }
        // The actions must be added before the banner: DockPanel stretches its last child by
        // default, so the banner fills whatever width the right-docked actions leave.
        DockPanel.SetDock(actions, Dock.Right);
        row.Children.Add(actions);
        row.Children.Add(banner);
        return row;
    }

    /// <summary>Spaces an action from its left neighbour.</summary>
    private static FrameworkElement Gap(FrameworkElement element) {
        // This replaces any margin the element already had, giving 8 pixels of left spacing only.
        element.Margin = new Thickness(8, 0, 0, 0);
        return element;
    }

    /// <summary>Replaces the whole row with a single warning banner carrying <paramref name="hint"/>.</summary>
    private static void Strip(DockPanel row, UIElement banner, string hint) {
        row.Children.Clear();
        row.Children.Add(Ux.Banner(hint, BannerTone.Warning, "pos-screen-notice"));
    }
}
