using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;

namespace DravaTra.App.Companions;

/// <summary>
/// The phone-service strip. Normally a quiet line that opens the sheet; a warning when a
/// phone has scanned and waits for this till to confirm it.
/// </summary>
public static class CompanionsBar
{
    /// <summary>
    /// Drawn only while the service is on; null otherwise.
    /// </summary>
    /// <param name="handoff">Opens the send-to-phone sheet; without it that button is left out.</param>
    public static UIElement? Build(StationHubView v, PosStationTexts t, Action open, Action? handoff = null)
    {
        // Null tells the caller to show no strip at all.
        if (v.Mode != StationMode.On) return null;

        var grid = new DockPanel { Margin = new Thickness(12, 6, 12, 2) };

        // A waiting phone takes over the whole strip; the send button and device count are left
        // out.
        if (v.Pending.Count > 0)
        {
            var check = Ux.Button(t.Check, "pos-station-bar-check", open, ButtonKind.Primary);
            check.Margin = new Thickness(12, 0, 0, 0);
            // Docked children go in before the last child, which fills the remaining width.
            DockPanel.SetDock(check, Dock.Right);
            grid.Children.Add(check);
            grid.Children.Add(Ux.Banner(t.BarPending, BannerTone.Warning, "pos-station-bar-pending"));
            return Ux.Group("pos-station-bar", grid, t.BarPending);
        }

        // Added first, so it sits rightmost; the send button docks to its left, 8 apart.
        var manage = Ux.Button("📱 " + t.Open, "pos-station-bar-open", open, ButtonKind.Quiet);
        DockPanel.SetDock(manage, Dock.Right);
        grid.Children.Add(manage);
        if (handoff is not null)
        {
            var send = Ux.Button("📱 " + PhoneHandoffTexts.ForLocale(Garvora.UI.Localization.GarvoraLanguage.Current).HandoffTitle,
                                 "pos-phone-handoff-open", handoff, ButtonKind.Tonal);
            send.Margin = new Thickness(0, 0, 8, 0);
            DockPanel.SetDock(send, Dock.Right);
            grid.Children.Add(send);
        }
        // The count shown is that of trusted phones.
        var line = Ux.Caption(t.Connected(v.Trusted.Count));
        line.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(line);
        return Ux.Group("pos-station-bar", grid, t.Connected(v.Trusted.Count));
    }
}
