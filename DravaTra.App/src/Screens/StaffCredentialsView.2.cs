/*
 * Shows a sheet for setting staff PINs and badges, driven entirely by a StaffCredentialsFlow.
 * Attach listens to the flow's Ui.Changed. It creates the view when the state becomes Open, closes
 * it when Open turns false, and re-renders on every change. Render rebuilds the body from the
 * state: a keypad for authentication while no Actor is set, and afterwards an employee picker with
 * PIN and badge editors. Keystrokes and pad clicks go to AuthKey and AuthBackspace, while the two
 * text boxes push edits back through SetPinInput and SetBadgeInput. Enter either authenticates or
 * saves, depending on the state and which editor has focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Core.Models;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// Sheet for managing employees' PINs and badges. The operator first
/// authenticates with a PIN or badge, typed on the keyboard or the on-screen pad.
/// </summary>
public sealed class StaffCredentialsView : UserControl, IPosSheet
{
    readonly StaffCredentialsFlow _flow;
    readonly StackPanel _body = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// Both editors are built once and reused. RenderEdit moves them into newly built rows on each
    /// render, so the same TextBox instances and their handlers persist.
    /// </summary>
    readonly TextBox _pin, _badge;
    /// <summary>
    /// True only while Sync writes a model value into an editor, so the TextChanged handlers do not
    /// send that value straight back to the flow.
    /// </summary>
    bool _syncing;

    StaffCredentialsView(StaffCredentialsFlow flow)
    {
        _flow = flow;
        Content = PosSheet.Frame(PosAppStrings.ServiceManageTitle, _body, flow.Close, "pos-staff-credentials");

        _pin = Ux.Input(Ux.Id("pos-staff-credentials-pin"),
            PosAppStrings.ServiceManageNewPin, "", secret: true, maxLenChars: 6);
        _pin.TextChanged += (_, _) => { if (!_syncing) flow.SetPinInput(_pin.Text); };
        _badge = Ux.Input(Ux.Id("pos-staff-credentials-badge"),
            PosAppStrings.ServiceManageBadgePlaceholder, "", maxLenChars: 64);
        _badge.TextChanged += (_, _) => { if (!_syncing) flow.SetBadgeInput(_badge.Text); };

        // During authentication there is no text box to hold focus, so the view itself must be
        // focusable to receive keyboard input.
        Focusable = true;
        // While nobody is authenticated, every typed character goes to the flow's auth input and
        // is marked handled. Once Actor is set, text reaches the editors normally.
        PreviewTextInput += (_, e) =>
        {
            if (flow.Ui.Value.Actor is not null) return;
            foreach (var c in e.Text) flow.AuthKey(c);
            e.Handled = true;
        };
        PreviewKeyDown += (_, e) =>
        {
            // Only Backspace is intercepted during auth; other keys fall through.
            if (flow.Ui.Value.Actor is not null) return;
            if (e.Key == Key.Back) { flow.AuthBackspace(); e.Handled = true; }
        };
        Loaded += (_, _) => Focus();
    }

    public static void Attach(PosShell shell, StaffCredentialsFlow flow)
    {
        StaffCredentialsView? open = null;
        // Each state change is queued onto the shell's dispatcher before any WPF object is
        // touched.
        flow.Ui.Changed += st => shell.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (!st.Open)
            {
                // The captured reference is cleared before shell.Close, so a re-entrant callback
                // during closing sees no open view and cannot close it twice.
                if (open is not null) { var o = open; open = null; shell.Close(o); }
                return;
            }
            if (open is null && st.Open)
            {
                open = new StaffCredentialsView(flow);
                shell.Open(open, "staff-credentials", SheetPlacement.Center, 460d);
            }
            open?.Render(st);
        }));
    }

    public void OnClosed()
    {
        // When the shell closes the sheet, the flow is told to close too. The Open check skips
        // this when the flow itself started the close.
        if (_flow.Ui.Value.Open) _flow.Close();
    }

    /// <summary>
    /// With no Actor, Enter starts authentication. Otherwise it saves whichever editor has keyboard
    /// focus and does nothing if neither does. The result is always true, and the started tasks are
    /// not awaited.
    /// </summary>
    public bool OnEnter()
    {
        if (_flow.Ui.Value.Actor is null)
        {
            _ = _flow.AuthenticateAsync();
            return true;
        }
        if (_pin.IsKeyboardFocusWithin) _ = _flow.SavePinAsync();
        else if (_badge.IsKeyboardFocusWithin) _ = _flow.SaveBadgeAsync();
        return true;
    }

    void Render(StaffCredentialsUi st)
    {
        // Focus is recorded before the body is cleared, because removing an editor from the tree
        // drops its focus.
        var focus = _pin.IsKeyboardFocusWithin ? _pin
            : _badge.IsKeyboardFocusWithin ? _badge : (TextBox?)null;

        _body.Children.Clear();
        if (st.Actor is null) RenderAuth(st); else RenderEdit(st);

        // The note is shown in green and the error in red. Both can appear at once, each using its
        // text as the group's accessible label.
        if (st.Note is { } n)
            _body.Children.Add(Ux.Group("pos-staff-credentials-note",
                Ux.Text(MsgText(n), "Garvora.Text.Caption",
                    Ux.Rgb(0x15803D), wrap: true), MsgText(n)));
        if (st.Error is { } e)
            _body.Children.Add(Ux.Group("pos-staff-credentials-error",
                Ux.Text(MsgText(e), "Garvora.Text.Caption",
                    Ux.Rgb(0xB91C1C), wrap: true), MsgText(e)));

        // The close button reads Cancel before authentication and Done after it. It is disabled
        // while the flow is busy.
        var close = Ux.Wide(Ux.Button(
            st.Actor is null ? PosAppStrings.PosCancel : PosAppStrings.ServiceManageDone,
            Ux.Id("pos-staff-credentials-close"), _flow.Close, enabled: !st.Busy), 0);
        close.Margin = new Thickness(0, 10, 0, 0);
        _body.Children.Add(close);

        // Focus is restored at Input priority so the re-added editor is in the tree first. During
        // auth with no editor focused, the view takes focus so typing still reaches its handlers.
        if (focus is not null)
            Dispatcher.BeginInvoke(new Func<bool>(focus.Focus),
                System.Windows.Threading.DispatcherPriority.Input);
        else if (st.Actor is null)
            Focus();
    }

    void RenderAuth(StaffCredentialsUi st)
    {
        var hint = Ux.Caption(PosAppStrings.ServiceManageAuthHint);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new Thickness(0, 0, 0, 10);
        _body.Children.Add(hint);

        // A badge-like value is always masked as 8 dots, hiding its length. A PIN shows one dot
        // per character, so "1234" displays four dots.
        var badge = StaffBadge.LooksLikeBadge(st.AuthValue);
        var display = st.AuthValue.Length == 0
            ? PosAppStrings.PosPinInputPlaceholder
            : new string('•', badge ? 8 : st.AuthValue.Length);
        var txt = Ux.Text(display, "Garvora.Text.Headline", wrap: true);
        txt.HorizontalAlignment = HorizontalAlignment.Center;
        // The accessible label is a single dot rather than the value, so screen readers never
        // expose the input.
        var input = Ux.Group("pos-staff-credentials-auth-input", txt,
            st.AuthValue.Length == 0 ? PosAppStrings.PosPinInputPlaceholder : "•");
        input.HorizontalAlignment = HorizontalAlignment.Center;
        _body.Children.Add(input);

        // Three columns hold 1–9 in three rows, then backspace, 0 and an empty Border filling the
        // twelfth cell.
        var pad = new UniformGrid { Columns = 3 };
        pad.Margin = new Thickness(0, 10, 0, 10);
        // The foreach variable is fresh on each iteration, so each key's lambda sends its own
        // digit.
        foreach (var d in "123456789")
            pad.Children.Add(PadKey(d.ToString(), enabled: !st.Busy, onClick: () => _flow.AuthKey(d)));
        pad.Children.Add(PadKey("⌫",
            enabled: !st.Busy && st.AuthValue.Length > 0,
            onClick: _flow.AuthBackspace));
        pad.Children.Add(PadKey("0", enabled: !st.Busy, onClick: () => _flow.AuthKey('0')));
        pad.Children.Add(new Border());
        _body.Children.Add(pad);

        _body.Children.Add(Ux.Wide(
            Ux.Button(st.Busy ? "…" : PosAppStrings.ServiceManageConfirm,
                Ux.Id("pos-staff-credentials-auth"), () => _ = _flow.AuthenticateAsync(),
                kind: ButtonKind.Primary, enabled: st.CanAuthenticate), 8));
    }

    void RenderEdit(StaffCredentialsUi st)
    {
        _body.Children.Add(Ux.Section(PosAppStrings.ServiceManageEmployee));
        // The "no employees" caption appears only when the list is empty, not loading and not
        // failed.
        if (st.Employees.Count == 0 && !st.Busy && st.Error is null)
            _body.Children.Add(Ux.Caption(PosAppStrings.ServiceManageNoEmployees));

        var wrap = new WrapPanel { Margin = new Thickness(0, 4, 0, 8) };
        foreach (var emp in st.Employees)
        {
            // Employees without a Sub are skipped, since picking one needs that value.
            if (emp.Sub is not { } sub) continue;
            var btn = Ux.Button(string.IsNullOrWhiteSpace(emp.Name) ? "—" : emp.Name,
                Ux.Id("pos-staff-credentials-employee"), () => _flow.Pick(sub),
                kind: st.TargetSub == sub ? ButtonKind.Primary : ButtonKind.Normal,
                enabled: !st.Busy);
            btn.Margin = new Thickness(0, 0, 6, 6);
            wrap.Children.Add(btn);
        }
        _body.Children.Add(wrap);

        // The editors appear only after an employee has been picked.
        if (st.TargetSub is null) return;

        // Editors are synced to the model input and moved into the freshly
        // built rows on every render.
        Sync(_pin, st.PinInput);
        Sync(_badge, st.BadgeInput);
        // A WPF element can have only one parent panel, so each editor is detached from the
        // previous render's row before being added again.
        Detach(_pin);
        Detach(_badge);

        var pinSave = Ux.Button(PosAppStrings.ServiceManageSetPin,
            Ux.Id("pos-staff-credentials-pin-save"), () => _ = _flow.SavePinAsync(),
            kind: ButtonKind.Normal, enabled: st.CanSavePin);
        pinSave.Margin = new Thickness(6, 0, 0, 0);
        var pinRow = new DockPanel();
        DockPanel.SetDock(pinSave, Dock.Right);
        pinRow.Children.Add(pinSave);
        pinRow.Children.Add(_pin);
        _body.Children.Add(Ux.Labeled(PosAppStrings.ServiceManageNewPin, pinRow));

        var badgeBox = Ux.Labeled(PosAppStrings.ServiceManageBadgeTitle, _badge);
        badgeBox.Margin = new Thickness(0, 8, 0, 0);
        _body.Children.Add(badgeBox);
        var badgeSave = Ux.Button(PosAppStrings.ServiceManageBadgeSave,
            Ux.Id("pos-staff-credentials-badge-save"), () => _ = _flow.SaveBadgeAsync(),
            kind: ButtonKind.Normal, enabled: st.CanSaveBadge);
        var badgeClear = Ux.Button(PosAppStrings.ServiceManageBadgeClear,
            Ux.Id("pos-staff-credentials-badge-clear"), () => _ = _flow.ClearBadgeAsync(),
            kind: ButtonKind.Normal, enabled: !st.Busy);
        badgeClear.Margin = new Thickness(6, 0, 0, 0);
        var badgeRow = Ux.Row(badgeSave, badgeClear);
        badgeRow.Margin = new Thickness(0, 6, 0, 0);
        _body.Children.Add(badgeRow);
    }

    void Sync(TextBox box, string want)
    {
        // Equal text is left alone, so typing never triggers a rewrite that would move the caret.
        // An outside change puts the caret at the end.
        if (box.Text == want) return;
        _syncing = true;
        box.Text = want;
        box.CaretIndex = want.Length;
        _syncing = false;
    }

    static void Detach(TextBox box)
    {
        if (box.Parent is Panel p) p.Children.Remove(box);
    }

    static Button PadKey(string label, bool enabled, Action onClick)
    {
        var b = Ux.Button(label, Ux.Id("pin-key-" + label), onClick,
            enabled: enabled);
        b.FontSize = 22;
        b.MinHeight = 56;
        b.Margin = new Thickness(4);
        // Pad keys do not take focus, so clicking them leaves focus on the view and keeps its
        // keyboard handlers active.
        b.Focusable = false;
        return b;
    }

    /// <summary>
    /// Maps each flow message to its localized text. Any unlisted value falls back to the generic
    /// error.
    /// </summary>
    public static string MsgText(StaffCredentialsMsg m) => m switch
    {
        StaffCredentialsMsg.AuthInvalid => PosAppStrings.PosPinInvalid,
        StaffCredentialsMsg.BadgeUnrecognized => PosAppStrings.ServiceBadgeInvalid,
        StaffCredentialsMsg.NoSecurityRights => PosAppStrings.ServiceManageAuthNoRights,
        StaffCredentialsMsg.AuthUnavailable => PosAppStrings.PosPinNetworkError,
        StaffCredentialsMsg.PinTaken => PosAppStrings.ServiceErrPinTaken,
        StaffCredentialsMsg.PinInvalid => PosAppStrings.ServiceErrPinInvalid,
        StaffCredentialsMsg.BadgeTaken => PosAppStrings.ServiceErrBadgeTaken,
        StaffCredentialsMsg.BadgeInvalid => PosAppStrings.ServiceErrBadgeInvalid,
        StaffCredentialsMsg.BadgeUnavailable => PosAppStrings.ServiceErrBadgeUnavailable,
        StaffCredentialsMsg.NoRights => PosAppStrings.ServiceErrNoRights,
        StaffCredentialsMsg.OutOfScope => PosAppStrings.ServiceErrOutOfScope,
        StaffCredentialsMsg.PinSaved => PosAppStrings.ServiceManagePinSaved,
        StaffCredentialsMsg.BadgeSaved => PosAppStrings.ServiceManageBadgeSaved,
        StaffCredentialsMsg.BadgeCleared => PosAppStrings.ServiceManageBadgeCleared,
        _ => PosAppStrings.ServiceErrGeneric,
    };
}
