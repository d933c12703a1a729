/*
 * Shows a right-hand sheet of buttons for switching the interaction mode of one location. Open
 * calls Current to find that location and its workspace, and does nothing when none can be
 * switched. Current prefers the location of an active taking and otherwise uses the session's
 * current location. In the sheet, each option has its own button. Choosing the open workspace only
 * closes the sheet. Choosing another closes the sheet and then asks the session to select that
 * workspace for the location.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

/// <summary>
/// Workspace chooser sheet.
///
/// It changes only the open location's interaction mode.
/// </summary>
public sealed class PosWorkspaceSheet : UserControl, IPosSheet
{
    private PosWorkspaceSheet(PosShell shell, string locationId, PosActiveWorkspace active)
    {
        var stack = new StackPanel();
        foreach (var option in active.Switchable)
        {
            var id = option.Id;
            // The open workspace is drawn as the primary button, and its click skips the
            // selection.
            var current = active.Workspace?.Id == id;
            var button = Ux.Button(option.Label, Ux.Id("pos-workspace-option-" + id), () =>
              {
                  shell.Close(this);
                  if (!current) shell.Session.SelectWorkspace(locationId, id);
              }, current ? ButtonKind.Primary : ButtonKind.Normal, fill: true);
            button.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            // A resource reference, so the minimum height follows later changes to the
            // "Pos.Size.Target" resource.
            button.SetResourceReference(MinHeightProperty, "Pos.Size.Target");
            button.Margin = new Thickness(0, 0, 0, 8);
            stack.Children.Add(button);
        }

        var hint = Ux.Caption(PosAppStrings.WinWorkspaceHint);
        hint.TextWrapping = System.Windows.TextWrapping.Wrap;
        hint.Margin = new Thickness(0, 4, 0, 0);
        stack.Children.Add(hint);

        Content = PosSheet.Frame(PosAppStrings.WinWorkspaceChoose, stack, () => shell.Close(this),
            "pos-workspace-sheet");
        System.Windows.Automation.AutomationProperties.SetName(this, PosAppStrings.WinWorkspaceTitle);
    }

    public static (string LocationId, PosActiveWorkspace Workspace)? Current(PosShell shell)
    {
        // An active taking wins. If its workspace cannot switch, the result is null and the
        // session's current location is not tried.
        if (shell.Session.Controller.Taking.Value is
            { Active: true, Location.Id: { } takingLocation } taking)
        {
            var takingWorkspace = taking.View.Workspace;
            return takingWorkspace is { CanSwitch: true }
                ? (takingLocation, takingWorkspace)
                : null;
        }

        // With no active taking, both a current location and a switchable workspace view for it
        // are required, or no sheet opens.
        if (shell.Session.CurrentLocation?.Id is not { } locationId
            || shell.Session.Controller.ViewFor(locationId)?.Workspace is not { CanSwitch: true } workspace)
        {
            return null;
        }

        return (locationId, workspace);
    }

    public static void Open(PosShell shell)
    {
        // A null from Current means there is nothing to switch, so no sheet is opened.
        if (Current(shell) is not var (locationId, workspace)) return;

        shell.Open(new PosWorkspaceSheet(shell, locationId, workspace), "pos-workspace",
            SheetPlacement.Right, 380);
    }
}
