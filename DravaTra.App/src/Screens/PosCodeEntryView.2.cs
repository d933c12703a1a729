/*
 * Builds four sheets for the register shell: a digit keypad that submits a typed code, an item
 * name and price editor, a menu-period picker and a remote-lock takeover. The edit and period
 * sheets are driven by their models through a static Attach. It subscribes to state changes and
 * posts each one to the shell's dispatcher. It creates and opens the sheet on the first open
 * state, refreshes it on later ones and closes it when the state reports closed. The lock sheet
 * instead closes and rebuilds itself on every screen or error change, and stays open only while
 * the register is not active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Data;

namespace DravaTra.App.Screens;

/// Keypad to enter a 1–13 char item/service code; submits it as one sell reference.
public sealed class PosCodeEntryView : UserControl, IPosSheet
{
    /// <summary>
    /// Lookup from code to catalog item, built once from the categories; used only to show the
    /// matched item's name as digits are typed.
    /// </summary>
    private readonly Dictionary<string, CdnMenuItem> _codes;
    private readonly Action<string> _submit;
    /// <summary>
    /// Shows an em dash while nothing is typed; Refresh keeps this in sync with _text.
    /// </summary>
    private readonly TextBlock _value = Ux.Text("—", "Garvora.Text.Headline");
    /// <summary>
    /// Holds a single space when no code matches, so the preview text is never empty.
    /// </summary>
    private readonly TextBlock _preview = Ux.Text(" ", "Garvora.Text.Caption");
    /// <summary>
    /// Backspace and submit keys, enabled only while at least one digit has been entered.
    /// </summary>
    private readonly List<Button> _needValue = [];
    /// <summary>
    /// Digits typed so far; Append accepts only 0–9 and caps the length at 13.
    /// </summary>
    private string _text = "";

    public PosCodeEntryView(IEnumerable<CdnCategory> categories, Action close, Action<string> submit)
    {
        _codes = PosItemCode.CodeMap(categories);
        _submit = submit;
        // The view is focusable and takes focus on Loaded, so physical keyboard input reaches the
        // handlers below; the keypad buttons are not focusable, so tapping them does not steal
        // that focus.
        Focusable = true;
        var column = new StackPanel();
        var hint = Ux.Caption(PosAppStrings.ServiceCodeEntryHint);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new Thickness(0, 0, 0, 12);
        column.Children.Add(hint);
        var value = Ux.Group("pos-code-entry-value", _value, PosAppStrings.ServiceCodeEntryTitle);
        value.HorizontalAlignment = HorizontalAlignment.Center;
        column.Children.Add(value);
        var preview = Ux.Group("pos-code-entry-preview", _preview, null);
        preview.HorizontalAlignment = HorizontalAlignment.Center;
        preview.Margin = new Thickness(0, 0, 0, 8);
        column.Children.Add(preview);
        // Children fill the three columns in the order added, giving rows 1–3, 4–6, 7–9, then
        // backspace, 0 and submit.
        var keys = new UniformGrid { Columns = 3 };
        foreach (var digit in "123456789")
        {
            keys.Children.Add(Key(digit.ToString(), () => Append(digit)));
        }
        var back = Key("⌫", Backspace, ButtonKind.Normal, "pos-code-entry-back");
        _needValue.Add(back);
        keys.Children.Add(back);
        keys.Children.Add(Key("0", () => Append('0')));
        var submitKey = Key("✓", Submit, ButtonKind.Primary, "pos-code-entry-submit");
        _needValue.Add(submitKey);
        keys.Children.Add(submitKey);
        column.Children.Add(keys);
        Content = PosSheet.Frame(PosAppStrings.ServiceCodeEntryTitle, column, close, "pos-code-entry");
        // Typed text goes through Append one char at a time, so non-digits and overflow are
        // dropped exactly as for key taps; marking it handled stops the text going any further.
        PreviewTextInput += (_, e) => { foreach (var c in e.Text) { Append(c); } e.Handled = true; };
        // Backspace is caught at key-down and routed to the same method as the on-screen key.
        PreviewKeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Back) { Backspace(); e.Handled = true; } };
        Loaded += (_, _) => Focus();
        // Initial render with empty _text, which disables backspace and submit.
        Refresh();
    }

    /// <summary>
    /// Enter runs Submit and always reports the key as consumed, even when nothing is typed and
    /// nothing is sent.
    /// </summary>
    public bool OnEnter()
    {
        Submit();
        return true;
    }

    private void Append(char c)
    {
        // Example: with 13 digits already entered, a further '5' is ignored; a letter is ignored
        // at any length.
        if (c is < '0' or > '9' || _text.Length >= 13)
        {
            return;
        }

        _text += c;
        Refresh();
    }

    private void Backspace()
    {
        if (_text.Length == 0)
        {
            return;
        }

        // The range drops the last char, e.g. "4021" becomes "402".
        _text = _text[..^1];
        Refresh();
    }

    private void Submit()
    {
        if (_text.Length > 0)
        {
            // Sends the raw digit string even when it matches no entry in _codes; nothing here
            // closes the view.
            _submit(_text);
        }
    }

    private void Refresh()
    {
        _value.Text = _text.Length == 0 ? "—" : _text;
        // Exact-match lookup: "40" shows a name only if "40" itself is a key, not for longer codes
        // starting with 40.
        _preview.Text = _codes.GetValueOrDefault(_text)?.Name ?? " ";
        foreach (var key in _needValue)
        {
            key.IsEnabled = _text.Length > 0;
        }
    }

    private static Button Key(string label, Action onClick, ButtonKind kind = ButtonKind.Normal, string? testId = null)
    {
        // Without an explicit test id the label is used, e.g. pos-code-key-7.
        var button = Ux.Button(label, Ux.Id(testId ?? $"pos-code-key-{label}"), onClick, kind);
        button.FontSize = 22;
        button.MinHeight = 64;
        button.Margin = new Thickness(4);
        button.Focusable = false;
        return button;
    }
}

/// Tap-to-edit item name/price. Opens once while the model is open; the
/// footer's Cancel/Save follow the model's busy flag.
public sealed class PosItemEditView : UserControl, IPosSheet
{
    private readonly PosItemEditModel _model;
    private readonly TextBox _name;
    private readonly TextBox _price;
    /// <summary>
    /// Created only when a location-scoped price already has its own value; null otherwise, which
    /// is why every use is null-conditional.
    /// </summary>
    private readonly CheckBox? _reset;
    private readonly StackPanel _status = new();
    /// <summary>
    /// Its content is replaced on each Refresh so the Cancel and Save buttons follow the busy flag.
    /// </summary>
    private readonly ContentControl _footer = new()
    {
        IsTabStop = false,
        Focusable = false,
    };

    private PosItemEditView(PosItemEditModel model, ItemEditForm form, string locationName, string currency)
    {
        _model = model;
        // The price label names the location when the edit applies only there, otherwise it uses
        // the all-locations wording.
        var sellHere = form.LocationScope
            ? PosAppStrings.ServiceItemEditPriceHere(locationName)
            : PosAppStrings.ServiceItemEditPriceAll;
        _name = Ux.Input(Ux.Id("pos-item-edit-name"), PosAppStrings.ServiceItemEditName, form.Name);
        // Invariant culture with "0.##" gives 12.5 for 12.50 and 12 for 12.00.
        _price = Ux.Input(Ux.Id("pos-item-edit-price"), sellHere, form.Price.ToString("0.##", CultureInfo.InvariantCulture), decimals: true);
        var fields = new StackPanel();
        fields.Children.Add(Ux.Labeled(PosAppStrings.ServiceItemEditName, _name));
        if (form.NameIsTranslation)
        {
            fields.Children.Add(Ux.Caption(PosAppStrings.ServiceItemEditNameTranslation));
        }
        fields.Children.Add(Ux.Labeled(sellHere, _price));
        fields.Children.Add(Ux.Caption(form.LocationScope
            ? PosAppStrings.ServiceItemEditHintHere(Ux.Price(form.BasePrice, currency))
            : PosAppStrings.ServiceItemEditHintAll));
        if (form.LocationScope && form.HasOwnPrice)
        {
            _reset = new CheckBox
            {
                Content = PosAppStrings.ServiceItemEditReset(Ux.Price(form.BasePrice, currency)),
                Margin = new Thickness(0, 8, 0, 0),
            };
            AutomationProperties.SetAutomationId(_reset, Ux.Id("pos-item-edit-reset"));
            // Checking reset disables the price box; Refresh applies the same rule combined with
            // the busy flag.
            _reset.Checked += (_, _) => _price.IsEnabled = false;
            _reset.Unchecked += (_, _) => _price.IsEnabled = true;
            fields.Children.Add(_reset);
        }
        if (form.OverridePrice is { } overridePrice)
        {
            var note = PosAppStrings.ServiceItemEditOverride(Ux.Price(overridePrice, currency));
            fields.Children.Add(Ux.Group("pos-item-edit-override", Ux.Caption(note), note));
        }
        fields.Children.Add(_status);
        Content = PosSheet.Frame(PosAppStrings.ServiceItemEditTitle, fields, model.Dismiss, "pos-item-edit", closeIconOnly: true, footer: _footer, autoFocusHeading: true);
    }

    /// Wires the model to a center sheet. Opens once; later states only
    /// refresh it, so an open dialog is never torn down mid-use.
    public static void Attach(PosShell shell, PosItemEditModel model)
    {
        // Captured by the handler; holds the one open view between state changes.
        PosItemEditView? open = null;
        // Each change is posted to the shell's dispatcher, so the view is only created and updated
        // on the UI thread.
        model.State.Changed += state => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!state.Open)
            {
                if (open is not null)
                {
                    // open is cleared before Close, so a later closed state, such as the one
                    // OnClosed triggers through Dismiss, finds nothing left to close.
                    var gone = open;
                    open = null;
                    shell.Close(gone);
                }
                return;
            }
            if (open is null)
            {
                // Requires state.Form and a current taking whenever the state is open; the
                // null-forgiving operators throw if either is missing.
                open = new PosItemEditView(model, state.Form!, shell.Session.CurrentLocation?.DisplayName ?? "", shell.Session.Controller.Taking!.Value.Currency);
                shell.Open(open, "item-edit", SheetPlacement.Center, 480);
            }
            open.Refresh(state);
        });
    }

    /// <summary>
    /// Prevents closing the sheet while a save is in progress.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        Save();
        return true;
    }

    public void OnClosed() => _model.Dismiss();

    private void Save()
    {
        if (!_model.State.Value.Busy)
        {
            // Null text becomes an empty string; the reset flag is true only when the checkbox
            // exists and is checked.
            _model.SaveAsync(new ItemEditDraft(_name.Text ?? "", _price.Text ?? "", _reset?.IsChecked == true));
        }
    }

    private void Refresh(ItemEditUiState state)
    {
        // The status area is rebuilt each time, so an earlier error disappears once the state
        // carries none.
        _status.Children.Clear();
        if (state.Error is { } error)
        {
            var color = Ux.Rgb(0xDC2626);
            _status.Children.Add(Ux.Group("pos-item-edit-error", Ux.Text(error, "Garvora.Text.Caption", color), error));
        }
        _name.IsEnabled = !state.Busy;
        // The price box stays disabled while reset is checked, even after busy clears.
        _price.IsEnabled = !state.Busy && _reset?.IsChecked != true;
        // Both buttons are disabled while busy, and Save shows an ellipsis in place of its label.
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.ServiceItemEditCancel, null, _model.Dismiss, ButtonKind.Normal, !state.Busy),
            Ux.Button(state.Busy ? "…" : PosAppStrings.ServiceItemEditSave, Ux.Id("pos-item-edit-save"), Save, ButtonKind.Primary, !state.Busy));
    }
}

/// Calendar menu-period override: pick a future period start or revert to
/// the base menu.
public sealed class PosMenuPeriodView : UserControl, IPosSheet
{
    private readonly PosMenuPeriodModel _model;
    private readonly StackPanel _body = new();

    private PosMenuPeriodView(PosMenuPeriodModel model)
    {
        _model = model;
        Content = PosSheet.Frame(PosAppStrings.ServiceMenuPeriodTitle, _body, model.Dismiss, "pos-menu-period", closeIconOnly: true, autoFocusHeading: true);
    }

    /// <summary>
    /// Same open-once pattern as the item editor: the first open state creates the view, later
    /// states only refresh it, and a closed state closes it.
    /// </summary>
    public static void Attach(PosShell shell, PosMenuPeriodModel model)
    {
        PosMenuPeriodView? open = null;
        model.State.Changed += state => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!state.Open)
            {
                if (open is not null)
                {
                    var gone = open;
                    open = null;
                    shell.Close(gone);
                }
                return;
            }
            if (open is null)
            {
                open = new PosMenuPeriodView(model);
                shell.Open(open, "menu-period", SheetPlacement.Center, 480);
            }
            open.Refresh(state);
        });
    }

    public bool CanDismiss => !_model.State.Value.Busy;

    public void OnClosed() => _model.Dismiss();

    private void Refresh(MenuPeriodUiState state)
    {
        _body.Children.Clear();
        // Without a form the body is left empty.
        if (state.Form is not { } form)
        {
            return;
        }
        _body.Children.Add(Ux.Caption(PosAppStrings.ServiceMenuPeriodHint));
        // The revert button appears only while an override is active.
        if (form.Active is { } active)
        {
            var line = PosAppStrings.ServiceMenuPeriodActive(active.Label ?? "", PosMenuPeriod.UntilLabel(active, _model.Timezone));
            _body.Children.Add(Ux.Group("pos-menu-period-active", Ux.Text(line, "Garvora.Text.Body", null, true), line));
            _body.Children.Add(Ux.Wide(Ux.Button(
                PosAppStrings.ServiceMenuPeriodRevert, Ux.Id("pos-menu-period-revert"), () => _model.RevertAsync(), ButtonKind.Normal, !state.Busy), 8));
        }
        // The empty-choices message can appear together with the active override block.
        if (form.Choices.Count == 0)
        {
            var empty = PosAppStrings.ServiceMenuPeriodEmpty;
            _body.Children.Add(Ux.Group("pos-menu-period-empty", Ux.Caption(empty), empty));
        }
        foreach (var choice in form.Choices)
        {
            var label = choice.Label + " · " + PosAppStrings.ServiceMenuPeriodStarts(choice.At);
            // Each button's id carries the choice's SourceId; pressing it picks that period, and
            // every button is disabled while busy.
            _body.Children.Add(Ux.Wide(Ux.Button(label, Ux.Id($"pos-menu-period-choice-{choice.SourceId}"), () => _model.PickAsync(choice), ButtonKind.Normal, !state.Busy), 8));
        }
        if (state.Error is { } error)
        {
            var color = Ux.Rgb(0xDC2626);
            _body.Children.Add(Ux.Group("pos-menu-period-error", Ux.Text(error, "Garvora.Text.Caption", color), error));
        }
    }
}

/// Unescapable center takeover while a pairing is remotely locked or retired:
/// dismissal is disabled and the only action unlocks or returns.
public sealed class PosRemoteLockView : UserControl, IPosSheet
{
    private PosRemoteLockView(PosRegisterModel model, PosRegisterScreen screen, string? error)
    {
        // Retired and locked states share this view; only the texts and test ids differ.
        var retired = screen.State == PosRegisterState.Retired;
        var mark = screen.Mark;
        var stack = Ux.Column(8, Ux.Caption(
            retired ? PosAppStrings.PosRetiredHint : PosAppStrings.PosRemoteLockHint));
        if (mark?.At is { } at)
        {
            // Local 24h time; a stamp that does not parse is shown as sent.
            var local = DateTimeOffset.TryParse(at, out var when)
                ? when.ToLocalTime().ToString("dd.MM HH:mm")
                : at;
            // An em dash stands in when no name came with the mark.
            var by = mark.ByName ?? "—";
            stack.Children.Add(Ux.Caption(retired
                ? PosAppStrings.PosRetiredBy(local, by)
                : PosAppStrings.PosLockedBy(by, local)));
        }
        if (mark?.Reason is { } reason)
        {
            var automation = Ux.Caption(PosAppStrings.PosRemoteLockReason(reason));
            AutomationProperties.SetAutomationId(automation, "pos-remote-lock-reason");
            stack.Children.Add(automation);
        }
        if (error is not null)
        {
            stack.Children.Add(Ux.Caption(error));
        }
        // The dismiss callback does nothing; the view goes away only when Attach sees the register
        // become active again.
        Content = PosSheet.Frame(
            retired ? PosAppStrings.PosRetiredTitle : PosAppStrings.PosRemoteLockTitle,
            stack,
            dismiss: () => { },
            retired ? "pos-register-retired" : "pos-remote-lock",
            Ux.Button(
                retired ? PosAppStrings.PosReturnButton : PosAppStrings.PosUnlockButton,
                Ux.Id("pos-remote-lock-unlock"),
                () => model.UnlockAsync(),
                ButtonKind.Primary),
            autoFocusHeading: false);
    }

    public static void Attach(PosShell shell, PosRegisterModel model)
    {
        PosRemoteLockView? open = null;
        // Rebuilds instead of refreshing: any open view is closed first, then a new one is built
        // from the current screen and error.
        void refresh()
        {
            shell.Dispatcher.BeginInvoke(() =>
            {
                if (open is not null)
                {
                    var gone = open;
                    open = null;
                    shell.Close(gone);
                }
                var screen = model.Screen.Value;
                // Active means no lock, so the view stays closed.
                if (screen.State == PosRegisterState.Active)
                {
                    return;
                }
                open = new PosRemoteLockView(model, screen, model.Error.Value);
                shell.Open(open, "pos-remote-lock", SheetPlacement.Center, 480);
            });
        }

        // Both the screen and the error trigger a rebuild, so a new error message appears even
        // without a screen change.
        model.Screen.Changed += _ => refresh();
        model.Error.Changed += _ => refresh();
    }

    /// <summary>
    /// Always false: the lock cannot be closed by the user.
    /// </summary>
    public bool CanDismiss => false;
}
