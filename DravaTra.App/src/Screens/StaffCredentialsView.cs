/*
 * A WPF sheet that drives a StaffCredentialsFlow. Before a manager signs in, it shows a masked
 * code with an on-screen numpad and passes keyboard keys and HID scans to the flow's auth input.
 * Once flow.Ui.Value.Actor is set, it lists employees, and after one is picked it shows PIN and
 * badge fields with save and clear buttons. The view stores no credentials itself: every edit goes
 * to the flow, and the static Attach rebuilds the sheet from each new state. The _syncing flag
 * stops text written back from that state from being sent to the flow again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra;
using DravaTra.Paper;
using DravaTra.Money;
using DravaTra.App.Ui;
using Garvora.Scan;
using Garvora.Scan.Hid;
using Garvora.UI;
using StringsP = DravaTra.App.Strings.PosAppStrings;

using Ux = DravaTra.App.Ui.Ux;
namespace DravaTra.App.Screens;

/// <summary>
/// Sheet for setting an employee's PIN and badge after a manager signs in: PIN entry by numpad or keyboard, a badge scan goes straight into the badge field (<see cref="IHidDirectInput"/>).
/// </summary>
public sealed class StaffCredentialsView : UserControl, IPosSheet, IHidDirectInput
{
    private readonly StaffCredentialsFlow _flow;
    private readonly StackPanel _body;
    /// <summary>
    /// _pin and _badge are created once and moved into freshly built rows on each render, so their
    /// text, caret and focus carry across re-renders.
    /// </summary>
    private readonly TextBox _pin;
    private readonly TextBox _badge;
    /// <summary>
    /// True only while Sync writes state into a text box, so the TextChanged handlers skip that
    /// programmatic change.
    /// </summary>
    private bool _syncing;

    private StaffCredentialsView(StaffCredentialsFlow flow)
    {
        _body = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
        _flow = flow;
        Content = PosSheet.Frame(StringsP.ServiceManageTitle, _body, flow.Close, "pos-staff-credentials");

        _pin = Ux.Input(Ux.Id("pos-staff-credentials-pin"), StringsP.ServiceManageNewPin, "", digits: true, maxLength: 6);
        // Typed text goes to the flow only; it comes back into the box through Render and Sync.
        _pin.TextChanged += (_, _) => { if (!_syncing) flow.SetPinInput(_pin.Text); };
        _badge = Ux.Input(Ux.Id("pos-staff-credentials-badge"), StringsP.ServiceManageBadgePlaceholder, "", maxLength: 64);
        _badge.TextChanged += (_, _) => { if (!_syncing) flow.SetBadgeInput(_badge.Text); };

        // Before sign-in the view itself takes the keyboard input for the PIN pad.
        Focusable = true;
        // Text input is taken only while no actor is signed in: each character of e.Text goes to
        // AuthKey and is marked handled. After sign-in, input falls through to the text boxes.
        PreviewTextInput += (_, e) =>
        {
            if (flow.Ui.Value.Actor is not null) return;
            foreach (char c in e.Text) flow.AuthKey(c);
            e.Handled = true;
        };
        PreviewKeyDown += (_, e) =>
        {
            // Only Backspace is intercepted, and only before sign-in; every other key keeps its
            // normal handling.
            if (flow.Ui.Value.Actor is not null || e.Key != Key.Back) return;
            flow.AuthBackspace();
            e.Handled = true;
        };
        // The view takes focus on load so that PreviewTextInput receives keys without a click.
        Loaded += (_, _) => Focus();
    }

    /// <summary>Follows the flow's state: opens, renders and closes the sheet in the shell.</summary>
    public static void Attach(PosShell shell, StaffCredentialsFlow flow)
    {
        // Holds the one live view for this Attach call, shared by the Render closure below.
        StaffCredentialsView? open = null;
        // Work is queued on the shell dispatcher. A closed state closes and forgets the view; an
        // open state creates the view once and then reuses it.
        void Render(StaffCredentialsUi st) => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (!st.Open)
            {
                // open is cleared before closing, so a later open state builds a new view.
                if (open is { } w) { open = null; shell.Close(w); }
                return;
            }
            if (open is null)
            {
                open = new StaffCredentialsView(flow);
                shell.Open(open, "staff-credentials", SheetPlacement.Center, 460);
            }
            open.Render(st);
        }));
        void OnLoaded(object? a, RoutedEventArgs b)
        {
            // Removing before adding keeps Render from being subscribed twice when Loaded fires
            // again.
            flow.Ui.Changed -= Render;
            flow.Ui.Changed += Render;
            // Renders at once when the flow is open or a view still exists, which covers changes
            // made while the shell was unloaded and unsubscribed.
            if (flow.Ui.Value.Open || open is not null) Render(flow.Ui.Value);
        }
        void OnUnloaded(object? a, RoutedEventArgs b) => flow.Ui.Changed -= Render;
        shell.Loaded += OnLoaded;
        shell.Unloaded += OnUnloaded;
    }

    /// <inheritdoc/>
    public void OnClosed()
    {
        // Closing from the shell informs the flow, unless the flow's state is already closed.
        if (_flow.Ui.Value.Open) _flow.Close();
    }

    /// <inheritdoc/>
    public bool OnEnter()
    {
        // Before sign-in Enter authenticates. After sign-in it saves whichever field has keyboard
        // focus, and with neither focused nothing is saved. It returns true in every case.
        if (_flow.Ui.Value.Actor is null)
            _flow.AuthenticateAsync();
        else if (_pin.IsKeyboardFocusWithin)
            _flow.SavePinAsync();
        else if (_badge.IsKeyboardFocusWithin)
            _flow.SaveBadgeAsync();
        return true;
    }

    /// <inheritdoc/>
    public bool OnHidScan(ScanEvent scan)
    {
        // A scan is swallowed while the flow is busy.
        var st = _flow.Ui.Value;
        if (st.Busy) return true;
        if (st.Actor is null)
        {
            // A scanned badge signs in: clear what was typed, type the scan in, then confirm.
            for (int i = st.AuthValue.Length; i > 0; i--) _flow.AuthBackspace();
            foreach (char c in scan.Raw) _flow.AuthKey(c);
            _flow.AuthenticateAsync();
            return true;
        }
        // A scan goes into the badge field when it has focus; Enter then saves the focused field.
        if (scan.Source != ScanSource.UnknownHid && _badge.IsKeyboardFocusWithin)
        {
            _badge.Text = scan.Raw;
            _badge.CaretIndex = _badge.Text.Length;
        }
        return (_pin.IsKeyboardFocusWithin || _badge.IsKeyboardFocusWithin) && OnEnter();
    }

    private void Render(StaffCredentialsUi st)
    {
        // Focus is recorded before Clear drops the rows holding the boxes, and is restored
        // afterwards at Input priority, after the new tree is in place.
        TextBox? focus = _pin.IsKeyboardFocusWithin ? _pin : _badge.IsKeyboardFocusWithin ? _badge : null;
        _body.Children.Clear();
        if (st.Actor is null) RenderAuth(st); else RenderEdit(st);
        if (st.Note is { } note)
            _body.Children.Add(Ux.Group("pos-staff-credentials-note",
                ScreenTone.Toned(MsgText(note), "Pos.SuccessText", "Garvora.Text.Caption", false), MsgText(note)));
        if (st.Error is { } err)
            _body.Children.Add(Ux.Group("pos-staff-credentials-error",
                ScreenTone.Error(MsgText(err), "Garvora.Text.Caption", false), MsgText(err)));
        // The label is Cancel before sign-in and Done after; the button is disabled while busy.
        var close = Ux.Wide<Button>(Ux.Button(st.Actor is null ? StringsP.PosCancel : StringsP.ServiceManageDone,
                Ux.Id("pos-staff-credentials-close"), _flow.Close,
                enabled: !st.Busy), 0)!;
        close.Margin = new(0, 10, 0, 0);
        _body.Children.Add(close);
        // If no field had focus and sign-in is pending, the view takes focus again so keys keep
        // reaching PreviewTextInput.
        if (focus is not null)
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () => focus.Focus());
        else if (st.Actor is null) Focus();
    }

    private void RenderAuth(StaffCredentialsUi st)
    {
        var hint = Ux.Caption(StringsP.ServiceManageAuthHint);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new(0, 0, 0, 10);
        _body.Children.Add(hint);

        // The code is masked: a dot per PIN digit, a fixed eight dots when it looks like a badge.
        bool badge = StaffBadge.LooksLikeBadge(st.AuthValue);
        // An empty code shows the placeholder, a four-digit PIN shows four dots, and anything that
        // looks like a badge shows eight dots whatever its length.
        var dots = Ux.Text(st.AuthValue.Length == 0 ? StringsP.PosPinInputPlaceholder : new string('•', badge ? 8 : st.AuthValue.Length),
            "Garvora.Text.Headline", null, false, true);
        dots.HorizontalAlignment = HorizontalAlignment.Center;
        // The group's accessible text is the placeholder or a single dot, never the code or its
        // length.
        var field = Ux.Group("pos-staff-credentials-auth-input", dots,
            st.AuthValue.Length == 0 ? StringsP.PosPinInputPlaceholder : "•");
        field.HorizontalAlignment = HorizontalAlignment.Center;
        _body.Children.Add(field);

        // Twelve cells in three columns: 1–9, then backspace, 0 and an empty cell.
        var pad = new UniformGrid { Columns = 3, Margin = new(0, 10, 0, 10) };
        foreach (char c in "123456789")
            pad.Children.Add(PadKey(c.ToString(), !st.Busy, () => _flow.AuthKey(c)));
        // Backspace is enabled only when something has been typed and the flow is not busy.
        pad.Children.Add(PadKey("⌫", !st.Busy && st.AuthValue.Length > 0, _flow.AuthBackspace));
        pad.Children.Add(PadKey("0", !st.Busy, () => _flow.AuthKey('0')));
        // Empty cell: confirming is the separate button below the pad.
        pad.Children.Add(new Border());
        _body.Children.Add(pad);

        // Shows an ellipsis while busy; enabled by st.CanAuthenticate.
        _body.Children.Add(Ux.Wide<Button>(Ux.Button(st.Busy ? "…" : StringsP.ServiceManageConfirm,
            Ux.Id("pos-staff-credentials-auth"), () => _flow.AuthenticateAsync(),
            ButtonKind.Primary, st.CanAuthenticate), 8)!);
    }

    private void RenderEdit(StaffCredentialsUi st)
    {
        _body.Children.Add(Ux.Section(StringsP.ServiceManageEmployee));
        // The empty-list caption is hidden while loading or after an error, so a failed load is
        // not shown as "no employees".
        if (st.Employees.Count == 0 && !st.Busy && st.Error is null)
            _body.Children.Add(Ux.Caption(StringsP.ServiceManageNoEmployees));

        var pickRow = new WrapPanel { Margin = new(0, 4, 0, 8) };
        foreach (var e in st.Employees)
        {
            // Employees without a Sub cannot be picked and are skipped; the picked one is drawn as
            // Primary.
            if (e.Sub is not { } sub) continue;
            var btn = Ux.Button(string.IsNullOrWhiteSpace(e.Name) ? "—" : e.Name,
                Ux.Id("pos-staff-credentials-employee"), () => _flow.Pick(sub),
                st.TargetSub == sub ? ButtonKind.Primary : ButtonKind.Normal, !st.Busy);
            btn.Margin = new(0, 0, 6, 6);
            pickRow.Children.Add(btn);
        }
        _body.Children.Add(pickRow);

        // No employee picked: the PIN and badge fields stay hidden.
        if (st.TargetSub is null) return;

        // Copies flow state into the boxes before they are placed in the new rows.
        Sync(_pin, st.PinInput);
        Sync(_badge, st.BadgeInput);
        // The fields are reused on every render: take them out of their previous rows first.
        Detach(_pin);
        Detach(_badge);
        var pinSave = Ux.Button(StringsP.ServiceManageSetPin, Ux.Id("pos-staff-credentials-pin-save"),
            () => _flow.SavePinAsync(), ButtonKind.Normal, st.CanSavePin);
        pinSave.Margin = new(6, 0, 0, 0);
        var pinRow = new DockPanel();
        // The save button docks right and is added first, so _pin, added last, fills the remaining
        // width.
        DockPanel.SetDock(pinSave, Dock.Right);
        pinRow.Children.Add(pinSave);
        pinRow.Children.Add(_pin);
        _body.Children.Add(Ux.Labeled(StringsP.ServiceManageNewPin, pinRow));
        var badgeField = Ux.Labeled(StringsP.ServiceManageBadgeTitle, _badge);
        badgeField.Margin = new(0, 8, 0, 0);
        _body.Children.Add(badgeField);
        var badgeSave = Ux.Button(StringsP.ServiceManageBadgeSave, Ux.Id("pos-staff-credentials-badge-save"),
            () => _flow.SaveBadgeAsync(), ButtonKind.Normal, st.CanSaveBadge);
        var badgeClear = Ux.Button(StringsP.ServiceManageBadgeClear, Ux.Id("pos-staff-credentials-badge-clear"),
            () => _flow.ClearBadgeAsync(), enabled: !st.Busy);
        badgeClear.Margin = new(6, 0, 0, 0);
        var badgeRow = Ux.Row(badgeSave, badgeClear);
        badgeRow.Margin = new(0, 6, 0, 0);
        _body.Children.Add(badgeRow);
    }

    /// <summary>
    /// Writes only when the text differs, so a box already matching the state keeps the caret where
    /// the user left it; otherwise the caret moves to the end.
    /// </summary>
    private void Sync(TextBox box, string want)
    {
        if (box.Text == want) return;
        _syncing = true;
        box.Text = want;
        box.CaretIndex = want.Length;
        _syncing = false;
    }

    /// <summary>Text shown for a message (<see cref="StaffCredentialsUi.Error"/> / <see cref="StaffCredentialsUi.Note"/>).</summary>
    public static string MsgText(StaffCredentialsMsg m) => m switch
    {
        StaffCredentialsMsg.AuthInvalid => StringsP.PosPinInvalid,
        StaffCredentialsMsg.AuthBadgeInvalid => StringsP.ServiceBadgeInvalid,
        StaffCredentialsMsg.AuthDenied => StringsP.ServiceManageAuthNoRights,
        StaffCredentialsMsg.AuthNetwork => StringsP.PosPinNetworkError,
        StaffCredentialsMsg.ErrPinTaken => StringsP.ServiceErrPinTaken,
        StaffCredentialsMsg.ErrPinInvalid => StringsP.ServiceErrPinInvalid,
        StaffCredentialsMsg.ErrBadgeTaken => StringsP.ServiceErrBadgeTaken,
        StaffCredentialsMsg.ErrBadgeInvalid => StringsP.ServiceErrBadgeInvalid,
        StaffCredentialsMsg.ErrBadgeUnavailable => StringsP.ServiceErrBadgeUnavailable,
        StaffCredentialsMsg.ErrNoRights => StringsP.ServiceErrNoRights,
        StaffCredentialsMsg.ErrOutOfScope => StringsP.ServiceErrOutOfScope,
        StaffCredentialsMsg.PinSaved => StringsP.ServiceManagePinSaved,
        StaffCredentialsMsg.BadgeSaved => StringsP.ServiceManageBadgeSaved,
        StaffCredentialsMsg.BadgeCleared => StringsP.ServiceManageBadgeCleared,
        _ => StringsP.ServiceErrGeneric,
    };

    /// <summary>
    /// Removes the box only from a Panel parent; any other parent is left as is.
    /// </summary>
    private static void Detach(TextBox box)
    {
        if (box.Parent is Panel panel) panel.Children.Remove(box);
    }

    /// <summary>
    /// Automation ids follow the label, e.g. "pin-key-7".
    /// </summary>
    private static Button PadKey(string label, bool enabled, Action onClick) =>
        ScreenTone.Key(Ux.Button(label, Ux.Id($"pin-key-{label}"), onClick, enabled: enabled));
}
