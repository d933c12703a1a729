/*
 * Provides the stop-list actions on hall tiles. StopWriter is created on first use and asks for
 * the data bucket, the owner id and the demo flag through delegates at each call, so it never
 * stores those values. OpenTileMenu either opens the item at once or shows a context menu on the
 * tile with an open entry plus stop or unstop entries. A chosen stop action runs StopAsync without
 * being awaited; StopAsync delegates to StopCoreAsync and shows the returned message as a flash.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using DravaTra.OrderLifecycle;
using DravaTra.App.Session;
using DravaTra.Taking;
using CdnMenuItem = Garvora.Orders.Hall.CdnMenuItem;
using Host = DravaTra.Host.TakingScreen;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>Stop-list writer, created on first use.</summary>
    private PosItemStopWriter StopWriter => _stopWriter ??= new PosItemStopWriter(
        Session.Storage,
        () => Session.Auth.Sessions.Brand.DataBucket,
        ct => Session.Auth.Sessions.CurrentOwnerIdAsync(ct),
        () => Session.Auth.Sessions.Brand.Circuit == Garvora.Core.Config.BrandCircuit.Demo);

    /// <summary>
    /// An owner's stop menu on a hall tile, gated at HallAdmin; without it,
    /// or without a location, the tap opens the item directly.
    /// </summary>
    private void OpenTileMenu(FrameworkElement tile, CdnMenuItem item, Action<CdnMenuItem> open)
    {
        // Without hall-admin rights or a selected location, no menu is built and the tap acts as a
        // plain open.
        if (!Session.CanHallAdmin || _ui.Location is null)
        {
            open(item);
            return;
        }

        var m = new System.Windows.Controls.ContextMenu { PlacementTarget = tile };
        AutomationProperties.SetAutomationId(m, "pos-tile-menu");
        m.Items.Add(Item(O.DishCard
            ? Strings.PosAppStrings.PosTakingDishInfo
            : Strings.PosAppStrings.ServiceItemEditTitle,
            "pos-tile-open", () => open(item)));
        m.Items.Add(new System.Windows.Controls.Separator());
        // A stop-listed item offers only unstop; any other item offers an indefinite stop and a
        // stop for today.
        if (item.Stoplist)
        {
            m.Items.Add(Item("↩ " + Strings.PosAppStrings.ServiceItemUnstop,
                "pos-tile-unstop", () => _ = StopAsync(item, PosStopMode.Unstop)));
        }
        else
        {
            m.Items.Add(Item("⛔ " + Strings.PosAppStrings.ServiceItemStop,
                "pos-tile-stop", () => _ = StopAsync(item, PosStopMode.Indefinite)));
            m.Items.Add(Item(Strings.PosAppStrings.ServiceItemStopToday,
                "pos-tile-stop-today", () => _ = StopAsync(item, PosStopMode.StopToday)));
        }

        System.Windows.Controls.MenuItem Item(string header, string testId, Action onClick)
        {
            var mi = new System.Windows.Controls.MenuItem { Header = header };
            AutomationProperties.SetAutomationId(mi, testId);
            mi.Click += (_, _) => onClick();
            return mi;
        }
        // Setting IsOpen shows the menu at its PlacementTarget, the tapped tile.
        m.IsOpen = true;
    }

    private async Task StopAsync(CdnMenuItem item, PosStopMode mode)
    {
        // The first result is discarded, and an empty message shows no flash.
        var (_, flash) = await StopCoreAsync(item, mode);
        if (flash.Length > 0) Session.ShowFlash(flash);
    }
}
