/*
 * Builds the staff item-edit sheet from one form snapshot and keeps it in step with the model's
 * state stream. Attach marshals each state change onto the shell's dispatcher: it creates and
 * opens a view on the first open state, closes it when the state turns closed, and otherwise calls
 * Refresh to redraw the error, busy state and footer. Name, price and the reset box are read back
 * only when Save builds a draft for the model; the sheet does no checking of its own. Cancel and
 * the host's close hooks both dismiss through the model.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;

namespace DravaTra.App.Screens;

/// <summary>
/// Staff item editor as a compact sheet: a small form (name, price), one
/// explaining line about where the edit applies, and primary actions. The
/// model owns async state and dismiss; this sheet only renders the
/// snapshot's form and forwards inputs.
/// </summary>
public sealed class PosItemEditView : UserControl, IPosSheet
{
    private readonly PosItemEditModel _model;
    private readonly TextBox _name;
    private readonly TextBox _price;
    /// <summary>
    /// Null unless the edit is location-scoped and the item already has its own price there. Save
    /// reads a null box as "not reset".
    /// </summary>
    private readonly CheckBox? _reset;
    private readonly StackPanel _status = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    private PosItemEditView(
        PosItemEditModel model, ItemEditForm form, string locationName, string currency)
    {
        _model = model;
        // Price label: where the typed price applies.
        string shownPrice = form.LocationScope
            ? PosAppStrings.ServiceItemEditPriceHere(locationName)
            : PosAppStrings.ServiceItemEditPriceAll;
        // The price is written with invariant culture and "0.##", so 12.5 shows as "12.5" and 3 as
        // "3".
        _name = Ux.Input(
            Ux.Id("pos-item-edit-name"), PosAppStrings.ServiceItemEditName, form.Name);
        _price = Ux.Input(
            Ux.Id("pos-item-edit-price"), shownPrice,
            form.Price.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), decimalInput: true);

        StackPanel body = new();
        body.Children.Add(Ux.Labeled(PosAppStrings.ServiceItemEditName, _name));
        if (form.NameIsTranslation)
        {
            body.Children.Add(Ux.Caption(PosAppStrings.ServiceItemEditNameTranslation));
        }
        body.Children.Add(Ux.Labeled(shownPrice, _price));
        body.Children.Add(Ux.Caption(form.LocationScope
            ? PosAppStrings.ServiceItemEditHintHere(Ux.Price(form.BasePrice, currency))
            : PosAppStrings.ServiceItemEditHintAll));
        // Checking reset disables the price field. Refresh keeps that rule, so the field does not
        // come back when a save finishes.
        if (form.LocationScope && form.HasOwnPrice)
        {
            _reset = new CheckBox
            {
                Content = PosAppStrings.ServiceItemEditReset(Ux.Price(form.BasePrice, currency)),
                Margin = new Thickness(0, 8, 0, 0),
            };
            AutomationProperties.SetAutomationId(_reset, Ux.Id("pos-item-edit-reset"));
            _reset.Checked += (_, _) => _price.IsEnabled = false;
            _reset.Unchecked += (_, _) => _price.IsEnabled = true;
            body.Children.Add(_reset);
        }
        // When an override price exists, it is shown as a caption line in its own group.
        if (form.OverridePrice is not null)
        {
            double global = form.OverridePrice.Value;
            string othersLine = PosAppStrings.ServiceItemEditOverride(
                Ux.Price(global, currency));
            body.Children.Add(Ux.Group(
                "pos-item-edit-override", Ux.Caption(othersLine), othersLine));
        }
        body.Children.Add(_status);
        Content = PosSheet.Frame(
            PosAppStrings.ServiceItemEditTitle, body, model.Dismiss, "pos-item-edit",
            footer: _footer);
    }

    /// <summary>
    /// The open view lives in this captured local, so there is at most one sheet per model at a
    /// time.
    /// </summary>
    public static void Attach(PosShell shell, PosItemEditModel model)
    {
        PosItemEditView? open = null;
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                if (open is not null)
                {
                    // open is cleared before Close, so a later open state builds a fresh view from
                    // that state's form.
                    PosItemEditView closing = open;
                    open = null;
                    shell.Close(closing);
                }
                return;
            }
            if (open is null)
            {
                // Form, location name and currency are read only here. Later states change status
                // and buttons, not the fields. st.Form! relies on an open state carrying a form.
                open = new PosItemEditView(
                    model, st.Form!, shell.Session.CurrentLocation?.DisplayName ?? "",
                    shell.Session.Controller.Taking.Value.Currency);
                shell.Open(open, "item-edit", SheetPlacement.Center, 480);
            }
            open.Refresh(st);
        });
    }

    /// <summary>
    /// The host cannot dismiss the sheet while a save is running.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        Save();
        return true;
    }

    /// <summary>Host click-outside / Esc already closed the sheet.</summary>
    public void OnClosed() => _model.Dismiss();

    /// <summary>
    /// The save is started and not awaited; its result comes back as a new state through Attach.
    /// Null texts are sent as empty strings.
    /// </summary>
    private void Save() =>
        _model.SaveAsync(new ItemEditDraft(
            _name.Text ?? "", _price.Text ?? "",
            _reset?.IsChecked == true));

    private void Refresh(ItemEditUiState st)
    {
        // The status area is rebuilt on each state, so an error disappears once the state no
        // longer carries one.
        _status.Children.Clear();
        if (st.Error is { } error)
        {
            _status.Children.Add(Ux.Group(
                "pos-item-edit-error", ScreenTone.Error(error), error));
        }
        _name.IsEnabled = !st.Busy;
        // The price stays disabled while busy or while reset is checked.
        _price.IsEnabled = !st.Busy && _reset?.IsChecked != true;
        // The footer is rebuilt on each state. Both buttons are disabled while busy, and the save
        // label becomes "…".
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.ServiceItemEditCancel, null, _model.Dismiss,
                enabled: !st.Busy),
            Ux.Button(
                st.Busy ? "…" : PosAppStrings.ServiceItemEditSave,
                Ux.Id("pos-item-edit-save"), Save, ButtonKind.Primary,
                enabled: !st.Busy));
    }
}
