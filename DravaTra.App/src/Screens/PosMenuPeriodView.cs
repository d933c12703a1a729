/*
 * Renders the menu-period sheet purely from the model's state. Attach opens one view when the
 * state opens, closes it when the state closes, and rebuilds the whole body on every change in
 * between. The pick and revert buttons start the model's async calls without awaiting them, and
 * their results come back as new states. While busy, every action button is disabled and the host
 * cannot dismiss the sheet.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

/// <summary>
/// Menu-period picker: choose one for now, or revert to the default. The model
/// owns the list, the active row and the save; this sheet only lays out a
/// snapshot.
/// </summary>
public sealed class PosMenuPeriodView : UserControl, IPosSheet
{
    private readonly PosMenuPeriodModel _model;
    private readonly StackPanel _body = new();

    /// <summary>
    /// The body starts empty and is filled only by Refresh.
    /// </summary>
    private PosMenuPeriodView(PosMenuPeriodModel model)
    {
        _model = model;
        Content = PosSheet.Frame(PosAppStrings.ServiceMenuPeriodTitle, _body, model.Dismiss, "pos-menu-period");
    }

    public static void Attach(PosShell shell, PosMenuPeriodModel model)
    {
        PosMenuPeriodView? open = null;
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                if (open is not null)
                {
                    // open is cleared before Close, so the next open state creates a fresh view.
                    var closing = open;
                    open = null;
                    shell.Close(closing);
                }
                return;
            }
            if (open is null)
            {
                open = new PosMenuPeriodView(model);
                shell.Open(open, "menu-period", SheetPlacement.Center, 480);
            }
            open.Refresh(st);
        });
    }

    public bool CanDismiss => !_model.State.Value.Busy;

    public void OnClosed() => _model.Dismiss();

    private void Refresh(MenuPeriodUiState st)
    {
        // The body is cleared first, so a state with no form leaves the sheet empty.
        _body.Children.Clear();
        MenuPeriodForm? form = st.Form;
        if (form is null)
        {
            return;
        }
        _body.Children.Add(Ux.Caption(PosAppStrings.ServiceMenuPeriodHint));

        MenuPeriodOverride? active = form.Active;
        // The active-period line and the revert button appear only while an override is in effect.
        // A missing label shows as an empty name.
        if (active is not null)
        {
            string line = PosAppStrings.ServiceMenuPeriodActive(
                active.Label ?? "", PosMenuPeriod.UntilLabel(active, _model.Timezone));
            _body.Children.Add(Ux.Group(
                "pos-menu-period-active",
                Ux.Text(line, "Garvora.Text.Body", bold: true), line));
            _body.Children.Add(Ux.Wide(Ux.Button(
                PosAppStrings.ServiceMenuPeriodRevert,
                Ux.Id("pos-menu-period-revert"), () => _ = _model.RevertAsync(),
                enabled: !st.Busy), 8));
        }

        // With no choices, an empty-list message appears and the loop below adds nothing.
        if (form.Choices.Count == 0)
        {
            string none = PosAppStrings.ServiceMenuPeriodEmpty;
            _body.Children.Add(Ux.Group("pos-menu-period-empty", Ux.Caption(none), none));
        }
        foreach (MenuPeriodChoice choice in form.Choices)
        {
            // Each button reads as the choice label, a middle dot, then its start text.
            string label = choice.Label + " · " + PosAppStrings.ServiceMenuPeriodStarts(choice.At);
            _body.Children.Add(Ux.Wide(Ux.Button(
                label, Ux.Id("pos-menu-period-choice-" + choice.SourceId),
                () => _ = _model.PickAsync(choice), enabled: !st.Busy), 8));
        }

        // Any error is added last, below the choices.
        if (st.Error is { } error)
        {
            _body.Children.Add(Ux.Group(
                "pos-menu-period-error", ScreenTone.Error(error), error));
        }
    }
}
