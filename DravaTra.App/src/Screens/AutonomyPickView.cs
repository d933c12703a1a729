/*
 * Shows a two-step unlock sheet over the session's autonomy model. The first step lists the
 * station's operators as buttons, and the second shows a four-digit PIN with a keypad for the
 * operator who was picked. Typed characters and Backspace go straight to the model. Any change to
 * the model or its UI state queues a full re-render, and Render rebuilds everything from the
 * model's current values, so the view keeps no state of its own. OnClosed clears the pick and
 * detaches both handlers, since otherwise the model's events would keep the closed view referenced
 * and rendering.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.Sync.Autonomy;

namespace DravaTra.App.Screens;

/// <summary>
/// The station's PIN sheet: pick who unlocks the station, key their PIN.
/// The roster comes from the station (<see cref="PosStation"/>).
/// </summary>
public sealed class AutonomyPickView : UserControl, IPosSheet
{
    private readonly PosAutonomy _model;

    private readonly StackPanel _body = new();

    public AutonomyPickView(PosShell shell)
    {
        _model = shell.Session.Autonomy;
        Content = PosSheet.Frame(
            PosAppStrings.AutonomyPickTitle,
            _body,
            () => shell.Close(this),
            closeId: "autonomy-pick-sheet");
        // The control must be focusable so the Loaded handler can give it keyboard focus and its
        // Preview handlers see keystrokes.
        Focusable = true;
        // Every character of the typed text is passed to Digit, digits or not, and the event is
        // marked handled so no child element receives it.
        PreviewTextInput += (_, e) =>
        {
            foreach (var ch in e.Text)
            {
                _model.Digit(ch);
            }

            e.Handled = true;
        };
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Back)
            {
                _model.Backspace();
                e.Handled = true;
            }
        };
        // Focus is taken on load so keyboard entry works without the user clicking into the sheet
        // first.
        Loaded += (_, _) => Focus();
        _model.Ui.Changed += OnUi;
        _model.Changed += OnStation;
        Render();
    }

    /// <summary>
    /// Both handlers queue Render on the control's dispatcher instead of rendering inline, so a
    /// change raised on another thread still updates the controls on their own thread.
    /// </summary>
    private void OnUi(PosAutonomyUi _) =>
        Dispatcher.BeginInvoke(Render);

    private void OnStation() =>
        Dispatcher.BeginInvoke(Render);

    /// <summary>
    /// Enter always submits and reports handled, even with fewer than four digits, while the Unlock
    /// button stays disabled until four are keyed.
    /// </summary>
    public bool OnEnter()
    {
        _model.Submit();
        return true;
    }

    /// <summary>
    /// Back first steps from the PIN step to the roster. On the roster step it returns false,
    /// leaving the back action unhandled.
    /// </summary>
    public bool OnBack()
    {
        if (_model.Ui.Value.Picked == null)
        {
            return false;
        }

        _model.Pick(null);
        return true;
    }

    public void OnClosed()
    {
        _model.Pick(null);
        _model.Ui.Changed -= OnUi;
        _model.Changed -= OnStation;
    }

    private void Render()
    {
        var ui = _model.Ui.Value;
        var station = _model.Station;
        // The body is rebuilt in a fixed order: session banner, clock warning, message, error,
        // then the current step.
        _body.Children.Clear();
        var session = station?.Session;
        _body.Children.Add(AutonomyUx.Pad(Ux.Banner(
            session is null
                ? PosAppStrings.AutonomyLockedBanner
                : PosAppStrings.AutonomyPinFor(session.Name),
            session is null ? BannerTone.Warning : BannerTone.Success,
            "autonomy-banner")));
        // A clock the station doubts is flagged here, with a way to confirm the time.
        var clockStatus = station?.ClockStatus();
        // Any non-empty status string counts as a doubted clock. A null station yields null, so no
        // clock banner is shown.
        if (!string.IsNullOrEmpty(clockStatus))
        {
            _body.Children.Add(AutonomyUx.Pad(
                Ux.Banner(PosAppStrings.AutonomyClockBanner, BannerTone.Error, "autonomy-clock-banner")));
            _body.Children.Add(Ux.Wide(
                Ux.Button(
                    PosAppStrings.AutonomyClockConfirm,
                    Ux.Id("autonomy-clock-confirm"),
                    _model.ConfirmTime)));
        }

        if (ui.Message is { } msg)
        {
            _body.Children.Add(AutonomyUx.Pad(Ux.Banner(msg, BannerTone.Success)));
        }

        if (ui.Error is { } error)
        {
            _body.Children.Add(AutonomyUx.Pad(Ux.Banner(error, BannerTone.Error)));
        }

        if (ui.Picked is not { } picked)
        {
            // Step one — who.
            _body.Children.Add(Ux.Wide(Ux.Group(
                "autonomy-pick-title",
                Ux.Caption(PosAppStrings.AutonomyPickHint),
                PosAppStrings.AutonomyPickHint)));
            // A null station is treated as an empty roster, which shows the empty banner and
            // stops.
            var roster = station?.Operators() ?? [];
            if (roster.Count == 0)
            {
                _body.Children.Add(AutonomyUx.Pad(
                    Ux.Banner(PosAppStrings.AutonomyPickEmpty, BannerTone.Info, "autonomy-pick-empty")));
                return;
            }

            foreach (var operatorItem in roster)
            {
                // A blank name falls back to the person's Id, so the button is never unlabelled.
                var label = operatorItem.Name.Length == 0 ? operatorItem.Person.Id : operatorItem.Name;
                if (operatorItem.Local)
                {
                    label += " · " + PosAppStrings.AutonomyLocalBadge;
                }

                if (!operatorItem.PinReady)
                {
                    label += " · " + PosAppStrings.AutonomyNoPinBadge;
                }

                // Operators without a PIN are still listed with a badge, but their button is
                // disabled so they can't be picked.
                _body.Children.Add(Ux.Wide(
                    Ux.Button(
                        label,
                        Ux.Id("autonomy-pick-person"),
                        () => _model.Pick(operatorItem),
                        enabled: operatorItem.PinReady),
                    bottom: 4));
            }

            return;
        }

        // Step two — the PIN and the keypad.
        var heading = Ux.Text(
            PosAppStrings.AutonomyPinFor(picked.Name.Length == 0 ? picked.Person.Id : picked.Name),
            "Garvora.Text.Title",
            bold: true);
        heading.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        _body.Children.Add(heading);

        // A three-digit PIN gives "•••○". This line needs Pin to be at most four characters,
        // because new string throws on a negative count.
        var dots = Ux.Text(
            new string('•', ui.Pin.Length) + new string('○', 4 - ui.Pin.Length),
            "Garvora.Text.Headline");
        dots.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        // The group's value carries only the PIN length, never the digits themselves.
        var pinValue = Ux.Group("autonomy-pin-value", dots, ui.Pin.Length.ToString(CultureInfo.InvariantCulture));
        pinValue.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        _body.Children.Add(pinValue);
        if (ui.PinError is { } pinError)
        {
            _body.Children.Add(AutonomyUx.Pad(Ux.Banner(pinError, BannerTone.Error, "autonomy-pin-error")));
        }

        // Numeric keypad — keys, not a focused field.
        Button Key(string label, Action onClick)
        {
            var key = Ux.Button(label, null, onClick);
            key.FontSize = 22;
            key.MinHeight = 60;
            key.Margin = new Thickness(4);
            // Keys can't take focus, so clicking one leaves keyboard focus where it was.
            key.Focusable = false;
            return key;
        }

        var pad = new UniformGrid { Columns = 3, Margin = new Thickness(0, 12, 0, 12) };
        foreach (var digit in "123456789")
        {
            pad.Children.Add(Key(digit.ToString(), () => _model.Digit(digit)));
        }

        // The bottom row holds backspace and zero, and an empty Border fills the third cell of the
        // three-column grid.
        pad.Children.Add(Key("⌫", _model.Backspace));
        pad.Children.Add(Key("0", () => _model.Digit('0')));
        pad.Children.Add(new Border());
        _body.Children.Add(pad);

        _body.Children.Add(Ux.Wide(
            Ux.Button(PosAppStrings.AutonomyUnlock, Ux.Id("autonomy-pin-submit"), _model.Submit,
                ButtonKind.Primary, enabled: ui.Pin.Length == 4),
            bottom: 8));
        _body.Children.Add(Ux.Wide(
            Ux.Button(PosAppStrings.AutonomyBack, null, () => _model.Pick(null)),
            bottom: 0));
    }
}

/// <summary>Small WPF helpers shared by the autonomy sheets.</summary>
internal static class AutonomyUx
{
    /// <summary>
    /// Wraps the element in a Border whose bottom margin, 8 by default, spaces stacked items apart.
    /// </summary>
    public static FrameworkElement Pad(UIElement element, double bottom = 8)
    {
        var border = new Border { Child = element };
        border.Margin = new Thickness(0, 0, 0, bottom);
        return border;
    }
}
