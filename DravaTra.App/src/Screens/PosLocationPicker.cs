using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace Garvora.Core.Models;

/// <summary>
/// The location caption in the header: shows where the POS works and, when the account has more
/// than one location, opens the choice on a tap. The choice sheet follows the session's
/// <see cref="PosSession.LocationChoice"/>: a list opens it, null closes it.
/// </summary>
public static class PosLocationPicker
{
    /// <summary>The current location's name, with "▾" when another can be chosen.</summary>
    public static string HeadText(PosSession session) =>
        (session.CurrentLocation?.DisplayName ?? "") + (session.CanSwitchLocation ? " ▾" : "");

    public static void Attach(PosShell shell, TextBlock place)
    {
        AutomationProperties.SetAutomationId(place, "pos-location-picker");
        place.MouseLeftButtonUp += (_, e) => e.Handled = shell.Session.OfferLocationSwitch();
        place.MouseEnter += (_, _) => place.Cursor = shell.Session.CanSwitchLocation ? Cursors.Hand : null;
        UIElement? open = null;
        shell.Session.LocationChoice.Changed += list => shell.Dispatcher.BeginInvoke(() =>
        {
            if (open is not null)
            {
                // Cleared first, so closing does not dismiss the next choice.
                var closing = open;
                open = null;
                shell.Close(closing);
            }
            if (list is not { Count: > 0 }) return;
            open = Sheet(shell.Session, list);
            shell.Open(open, "location-choice", SheetPlacement.Center, 420);
        });
    }

    private static UIElement Sheet(PosSession session, IReadOnlyList<LocationInfo> list)
    {
        var current = session.CurrentLocation?.Id;
        var col = Ux.Column(8, Ux.Section(PosAppStrings.PosShiftChooseLocation));
        foreach (var loc in list)
        {
            var id = loc.Id;
            col.Children.Add(Ux.Button(loc.DisplayName ?? id, Ux.Id("pos-location-option-" + id),
                () => session.ChooseLocation(id), id == current ? ButtonKind.Primary : ButtonKind.Normal));
        }
        col.Children.Add(Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-location-cancel"), session.DismissLocationChoice));
        return new Border { Padding = new Thickness(16), Child = new ScrollViewer { Content = col, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
    }
}
