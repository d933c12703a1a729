/*
 * Builds the sheet and its bottom-corner trigger for tipping a settled order, both driven by the
 * state events of a PosTipAfter model. Attach and Bar each subscribe to those events and handle
 * them on the shell's dispatcher. Attach opens, swaps or closes one sheet per target order and
 * pushes its busy flag into it, while Bar rebuilds the trigger button. Inside the sheet, the
 * amount text box is the single source of the tip: presets only write into it, and Refresh
 * rebuilds the presets, method chips and footer from that text and the busy flag on every change.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>Tips an order that was already settled: preset shares of its total, or any amount, paid by either method.</summary>
public sealed class TipAfterView : UserControl, IPosSheet
{
    private readonly PosTipAfter _model;
    private readonly TipAfterTarget _target;
    private readonly TextBox _custom;
    private readonly WrapPanel _presets = new();
    private readonly StackPanel _methods = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    private string _method;
    private int? _preset;
    private bool _busy;

    private TipAfterView(PosTipAfter model, TipAfterTarget target)
    {
        _model = model;
        _target = target;
        // With no methods listed, this fallback is never in Methods, so CanConfirm stays false and
        // the sheet cannot confirm.
        _method = target.Methods.FirstOrDefault() ?? "cash";

        _custom = MoneyUx.AmountField(Ux.Input(Ux.Id("pos-tip-after-custom"), PosAppStrings.TipAfterCustom));
        _custom.TextChanged += (_, _) =>
        {
            // Only a change made while the field has keyboard focus counts as typing and drops the
            // preset highlight; text written by PickPreset while focus is elsewhere keeps it.
            if (_custom.IsKeyboardFocusWithin)
                _preset = null;
            Refresh();
        };

        var hint = Ux.Caption(PosAppStrings.TipAfterHint);
        hint.Margin = new Thickness(0, 0, 0, 12);

        Content = PosSheet.Frame(
            $"{PosAppStrings.TipAfterTitle} · №{target.OrderNumber}",
            Ux.Column(8,
                hint,
                _presets,
                Ux.Labeled(PosAppStrings.TipAfterCustom, _custom),
                _methods),
            model.CloseSheet, "pos-tip-after-sheet", _footer);

        Loaded += (_, _) => _custom.Focus();
        Refresh();
    }

    public static void Attach(PosShell shell, PosTipAfter model)
    {
        TipAfterView? open = null;
        // BeginInvoke moves each state change onto the UI thread; the captured variable open holds
        // the one sheet shown at a time.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open || st.Target is null)
            {
                if (open is not null)
                {
                    // The reference is dropped before closing, so a change queued while the sheet
                    // closes finds no sheet to close again.
                    var v = open;
                    open = null;
                    shell.Close(v);
                }
                return;
            }
            // A view reads its target only when it is built, so a new order gets a fresh sheet
            // rather than the old order's presets and methods.
            if (open is not null && open._target.OrderId != st.Target.OrderId)
            {
                shell.Close(open);
                open = null;
            }
            if (open is null)
            {
                open = new TipAfterView(model, st.Target);
                shell.Open(open, "tip-after", SheetPlacement.Center, 480);
            }
            // Busy is copied on every change, including the one that opened the sheet, and Refresh
            // then disables the controls to match.
            open._busy = st.Busy;
            open.Refresh();
        });
    }

    /// <summary>
    /// The collapsed trigger for the tip sheet: shown while the model has a target,
    /// cleared as soon as it has none.
    /// </summary>
    public static UIElement Bar(PosShell shell, PosTipAfter model)
    {
        var host = new ContentControl
        {
            IsTabStop = false,
            Focusable = false,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 16, 88),
        };
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            var t = st.Target;
            if (t is null)
            {
                host.Content = null;
                return;
            }
            // The amount already added is appended in brackets only when it is positive.
            var label = $"＋ {PosAppStrings.TipAfterOpen} · №{t.OrderNumber}"
                + (t.Added > 0 ? " (" + Ux.Price(t.Added, t.Currency) + ")" : "");
            var open = Ux.Button(label, Ux.Id("pos-tip-after-button"), model.OpenSheet,
                ButtonKind.Primary, enabled: !st.Busy);
            var x = Ux.IconButton("\uE711", PosAppStrings.PosCancel, null, model.Dismiss);
            x.IsEnabled = !st.Busy;
            x.Margin = new Thickness(4, 0, 0, 0);
            var row = MoneyUx.Surface(Ux.Row(open, x));
            row.Padding = new Thickness(8);
            host.Content = Ux.Group("pos-tip-after-bar", row, label);
        });
        return host;
    }

    public bool CanDismiss => !_busy;
    /// <summary>
    /// Enter confirms only when the footer's confirm button would be enabled.
    /// </summary>
    public bool OnEnter()
    {
        if (CanConfirm(Amount()))
            _model.ConfirmAsync(Amount(), _method);
        return true;
    }
    public void OnClosed() => _model.CloseSheet();

    /// <summary>
    /// Commas become dots and parsing uses the invariant culture, so "12,345" reads as 12.345 and
    /// rounds to 12.35. Empty, unparsable, zero or negative text gives 0, as does "1,234.5", whose
    /// two dots fail to parse.
    /// </summary>
    private double Amount() =>
        double.TryParse(_custom.Text.Trim().Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v > 0
            ? Math.Round(v, 2, MidpointRounding.AwayFromZero)
            : 0;

    /// <summary>
    /// An amount of 0 stands for no valid entry, so it blocks confirming alongside the busy flag
    /// and a method the target does not list.
    /// </summary>
    private bool CanConfirm(double amount) =>
        !_busy && amount > 0 && _target.Methods.Contains(_method);

    private void PickPreset(int p)
    {
        _preset = p;
        // A fixed culture, so the preset's text parses back to what <see cref="Amount"/> reads.
        _custom.Text = PosTipAfter.Preset(_target, p)
            .ToString("0.##", CultureInfo.InvariantCulture);
        Refresh();
    }

    private void Refresh()
    {
        var amount = Amount();

        // Presets and method chips are rebuilt from scratch on each call, so their selected state
        // and enabled flags follow the current preset, method and busy flag.
        _presets.Children.Clear();
        if (_target.Subtotal > 0) // no meaningful share of a zero subtotal to pick
            foreach (var p in _target.Presets)
            {
                // The label shows the share in the order's own currency.
                var b = MoneyUx.QuickKey($"{p}% · {Ux.Price(PosTipAfter.Preset(_target, p), _target.Currency)}",
                    _preset == p, Ux.Id($"pos-tip-after-preset-{p}"), () => PickPreset(p));
                b.IsEnabled = !_busy;
                b.Margin = new Thickness(0, 0, 8, 8);
                _presets.Children.Add(b);
            }

        _methods.Children.Clear();
        // A single method needs no choice, so its chips are left out and the constructor's default
        // is used.
        if (_target.Methods.Count > 1)
        {
            _methods.Children.Add(Ux.Section(PosAppStrings.TipAfterMethod));
            var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
            foreach (var m in _target.Methods)
            {
                var chip = MoneyUx.Target<ToggleButton>(Ux.Chip(
                    m == "card" ? PosAppStrings.PosPaymentCard : PosAppStrings.PosPaymentCash,
                    _method == m, Ux.Id("pos-tip-after-method-" + m), () => { _method = m; Refresh(); }));
                chip.IsEnabled = !_busy;
                chip.Margin = new Thickness(0, 0, 8, 0);
                row.Children.Add(chip);
            }
            _methods.Children.Add(row);
        }

        _custom.IsEnabled = !_busy;
        // While busy the confirm button shows an ellipsis; otherwise it carries the parsed amount
        // once that amount is positive.
        var label = _busy
            ? "…"
            : amount > 0
                ? PosAppStrings.TipAfterConfirm + " · " + Ux.Price(amount, _target.Currency)
                : PosAppStrings.TipAfterConfirm;
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.CloseSheet,
                ButtonKind.Quiet, enabled: !_busy),
            Ux.Button(label, Ux.Id("pos-tip-after-confirm"),
                () => _model.ConfirmAsync(Amount(), _method), ButtonKind.Critical,
                enabled: CanConfirm(amount)));
    }
}
