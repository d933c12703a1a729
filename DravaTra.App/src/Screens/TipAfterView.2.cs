using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// The sheet and the bar for <see cref="PosTipAfter"/>. Sheet first; the bar is the
/// walked-away-from fallback for the same pending target and one confirm path.
/// </summary>
public sealed class TipAfterView : UserControl, IPosSheet
{
    private readonly PosTipAfter _model;
    private readonly TipAfterTarget _target;
    private readonly TextBox _custom;
    private readonly WrapPanel _presets = new();
    private readonly StackPanel _methods = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Defaults to the first allowed method, or "cash" when the target lists none; CanConfirm still
    /// requires it to be in Methods.
    /// </summary>
    private string _method;
    /// <summary>
    /// Which percentage chip is highlighted; null once the amount has been typed by hand.
    /// </summary>
    private int? _preset;
    private bool _busy;

    private TipAfterView(PosTipAfter model, TipAfterTarget target)
    {
        _model = model;
        _target = target;
        _method = target.Methods.FirstOrDefault() ?? "cash";
        _custom = Ux.Input(Ux.Id("pos-tip-after-custom"), PosAppStrings.TipAfterCustom, "", numeric: true);
        _custom.TextChanged += (_, _) =>
        {
            // Typing abandons the preset: the chip and the number must never disagree.
            if (_custom.IsKeyboardFocusWithin) _preset = null;
            Refresh();
        };

        var hint = Ux.Caption(PosAppStrings.TipAfterHint);
        hint.Margin = new Thickness(0, 0, 0, 12);
        var panel = Ux.Column(8, hint, _presets, Ux.Labeled(PosAppStrings.TipAfterCustom, _custom), _methods);
        var title = $"{PosAppStrings.TipAfterTitle} · №{target.OrderNumber}";
        Content = PosSheet.Frame(title, panel, model.CloseSheet, "pos-tip-after-sheet", _footer);

        Loaded += (_, _) => _custom.Focus();
        Refresh();
    }

    /// <summary>Mount the sheet as the shell's modal while a target exists, matched by order id.</summary>
    public static void Attach(PosShell shell, PosTipAfter model)
    {
        TipAfterView? open = null;
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            // A closed state or missing target unmounts the sheet; open is cleared before Close so
            // OnClosed's CloseSheet callback never sees a stale reference.
            if (!st.Open || st.Target == null)
            {
                if (open != null)
                {
                    var closing = open;
                    open = null;
                    shell.Close(closing);
                }
                return;
            }

            // A new sale already replaced the previous target; anything mounted for the old
            // one is a different order and must close rather than carry stale totals.
            if (open != null && open._target.OrderId != st.Target.OrderId)
            {
                shell.Close(open);
                open = null;
            }

            // When the same order is still open, the existing sheet is reused so typed text and
            // chosen method survive state updates.
            if (open == null)
            {
                open = new TipAfterView(model, st.Target);
                shell.Open(open, "tip-after", SheetPlacement.Center, 480);
            }

            // Busy is pushed from the model on every change so all controls and dismissal follow
            // the confirm in flight.
            open._busy = st.Busy;
            open.Refresh();
        });
    }

    /// <summary>Minimal bar for a walked-away-from sale: opens the same sheet, dismisses the same way.</summary>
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
            // The bar follows only the target, not Open, so it stays while the sheet is closed and
            // vanishes once the target is gone.
            if (st.Target == null)
            {
                host.Content = null;
                return;
            }

            var target = st.Target;
            var label = $"＋ {PosAppStrings.TipAfterOpen} · №{target.OrderNumber}"
                        + (target.Added > 0 ? " (" + Ux.Price(target.Added, target.Currency) + ")" : "");
            var open = Ux.Button(label, Ux.Id("pos-tip-after-button"), model.OpenSheet, ButtonKind.Primary, !st.Busy);
            var dismiss = Ux.IconButton("\uE711", PosAppStrings.PosCancel, null, model.Dismiss);
            dismiss.IsEnabled = !st.Busy;
            dismiss.Margin = new Thickness(4, 0, 0, 0);
            var row = Ux.Row(open, dismiss);
            var card = new Border { Child = row, Padding = new Thickness(8), CornerRadius = new CornerRadius(12) };
            card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
            host.Content = Ux.Group("pos-tip-after-bar", card, label);
        });
        return host;
    }

    /// <summary>
    /// The sheet cannot be dismissed while a confirm is running.
    /// </summary>
    public bool CanDismiss => !_busy;

    public bool OnEnter()
    {
        // Enter is always consumed, even when the amount is not confirmable, so it never reaches
        // other handlers.
        if (CanConfirm(Amount())) _model.ConfirmAsync(Amount(), _method);
        return true;
    }

    public void OnClosed() => _model.CloseSheet();

    private double Amount()
    {
        // Invariant culture on the way in as well as out: a comma-decimal locale typing "7,5"
        // must mean 7.5, not 75, and the preset strings already use the dot.
        return double.TryParse(_custom.Text.Trim().Replace(',', '.'), NumberStyles.Float,
                   CultureInfo.InvariantCulture, out var amount) && amount > 0
            ? Math.Round(amount, 2, MidpointRounding.AwayFromZero)
            : 0;
    }

    private bool CanConfirm(double amount) =>
        !_busy && amount > 0 && _target.Methods.Contains(_method);

    private void PickPreset(int p)
    {
        _preset = p;
        // Formatted with at most two decimals in invariant culture so Amount parses it back to the
        // same value, e.g. 3.5 rather than "3.50".
        _custom.Text = PosTipAfter.Preset(_target, p).ToString("0.##", CultureInfo.InvariantCulture);
        Refresh();
    }

    private void Refresh()
    {
        var amount = Amount();

        _presets.Children.Clear();
        // No chips without a subtotal to take a percentage of: a custom amount is always
        // possible, guessing tip from nothing is not.
        if (_target.Subtotal > 0)
        {
            foreach (var p in _target.Presets)
            {
                var chip = Ux.Chip($"{p}% · {Ux.Price(PosTipAfter.Preset(_target, p), _target.Currency)}",
                    selected: _preset == p, Ux.Id($"pos-tip-after-preset-{p}"), () => PickPreset(p));
                chip.IsEnabled = !_busy;
                chip.Margin = new Thickness(0, 0, 8, 8);
                _presets.Children.Add(chip);
            }
        }

        _methods.Children.Clear();
        // With a single method there is nothing to choose, so the picker is omitted and _method
        // stays at that method.
        if (_target.Methods.Count > 1)
        {
            _methods.Children.Add(Ux.Section(PosAppStrings.TipAfterMethod));
            var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
            foreach (var m in _target.Methods)
            {
                var radio = Ux.Chip(m == "card" ? PosAppStrings.PosPaymentCard : PosAppStrings.PosPaymentCash,
                    selected: _method == m, Ux.Id("pos-tip-after-method-" + m), () =>
                    {
                        _method = m;
                        Refresh();
                    });
                radio.IsEnabled = !_busy;
                radio.Margin = new Thickness(0, 0, 8, 0);
                row.Children.Add(radio);
            }

            _methods.Children.Add(row);
        }

        _custom.IsEnabled = !_busy;
        // While busy the label shows only an ellipsis so a second confirm is not invited with a
        // stale amount.
        var confirmLabel = _busy
            ? "…"
            : amount > 0
                ? PosAppStrings.TipAfterConfirm + " · " + Ux.Price(amount, _target.Currency)
                : PosAppStrings.TipAfterConfirm;
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.CloseSheet, enabled: !_busy),
            Ux.Button(confirmLabel, Ux.Id("pos-tip-after-confirm"),
                () => _model.ConfirmAsync(Amount(), _method), ButtonKind.Primary, CanConfirm(amount)));
    }
}
