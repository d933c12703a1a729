/*
 * Shows a centered sheet where a cashier declares the cash tips for a shift, driven by the
 * observable state of a PosTipDeclareModel. Attach subscribes to that state, creates and opens one
 * view when it turns open, refreshes that same view on each later change, and closes it when the
 * state closes. Typing in the amount box pushes the text back to the model through SetText.
 * Refresh rebuilds the body and footer from each state snapshot. Enter and the Save button start
 * SaveAsync, and the Clear button appears only once cash is already declared.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using MoneyMath = DravaTra.Money.ShiftTips;

namespace DravaTra.App.Screens;

/// <summary>
/// Sheet декларации чаевых за смену. Esc/✕ closes without changes.
/// </summary>
public sealed class TipDeclareView : UserControl, IPosSheet
{
    private readonly PosTipDeclareModel _model;
    private readonly TextBox _amount;
    private readonly StackPanel _body;
    private readonly ContentControl _footer;

    private TipDeclareView(PosTipDeclareModel model)
    {
        _model = model;
        _body = new StackPanel();
        _footer = new ContentControl { IsTabStop = false, Focusable = false };
        _amount = MoneyUx.AmountField(Ux.Input(
            Ux.Id("pos-tips-amount"),
            PosAppStrings.ServiceTipsAmount, "", decimalInput: true, maxLength: 0));
        // The comparison stops a feedback loop: when Refresh writes the model's text into the box,
        // TextChanged fires, but the texts already match, so SetText is not called again.
        _amount.TextChanged += (_, _) => { if (_amount.Text != _model.State.Value.Text) _model.SetText(_amount.Text ?? ""); };
        var hint = Ux.Caption(PosAppStrings.ServiceTipsHint);
        hint.Margin = new(0, 0, 0, 12);
        Content = PosSheet.Frame(
            PosAppStrings.ServiceTipsTitle,
            Ux.Column(8, hint, _body),
            model.Dismiss,
            "pos-tips-sheet",
            _footer);
        // Renders the state current at construction; Attach also refreshes with the changed state
        // straight after opening.
        Refresh(model.State.Value);
    }

    /// <summary>Keeps the sheet in step with the model's open state.</summary>
    public static void Attach(PosShell shell, PosTipDeclareModel model)
    {
        // Captured by the handler, so each model has at most one open sheet across state changes.
        TipDeclareView? open = null;
        // Each change is queued on the shell's dispatcher, so all view work runs on the UI thread.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                // The reference is cleared before closing, so the next open state builds a fresh
                // view.
                if (open is { } v) { open = null; shell.Close(v); }
                return;
            }
            if (open is null)
            {
                open = new TipDeclareView(model);
                shell.Open(open, "tips-declare", SheetPlacement.Center, width: 480);
            }
            open.Refresh(st);
        });
    }

    /// <summary>
    /// Dismissal is refused while a save or clear is in flight.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        var st = _model.State.Value;
        // Saves only with a loaded shift and no running operation, yet Enter is reported as
        // handled either way.
        if (st is { Shift: not null, Busy: false }) _model.SaveAsync();
        return true;
    }

    /// <summary>
    /// Any close of the sheet is reported to the model as a dismissal.
    /// </summary>
    public void OnClosed() => _model.Dismiss();

    private void Refresh(TipDeclareUiState st)
    {
        // The body is rebuilt on every refresh. _amount is one instance kept across refreshes, and
        // it is taken out of its previous labeled container before it is added again.
        _body.Children.Clear();
        if (st.Loading) _body.Children.Add(Ux.Group("pos-tips-loading", Ux.Caption(PosAppStrings.ServiceTipsLoading), PosAppStrings.ServiceTipsLoading));
        if (st.Shift is { } shift)
        {
            var name = PosAppStrings.ServiceTipsShiftOf(st.Name, st.ShiftDate);
            _body.Children.Add(Ux.Group("pos-tips-shift", Ux.Text(name, "Garvora.Text.Body"), name));
            // The badge formats the stored minor units as major text and shows only for a positive
            // declared amount.
            if (shift.DeclaredCashMinor > 0)
            {
                var badge = "💵 " + PosAppStrings.ServiceTipsDeclared(MoneyMath.MajorText(shift.DeclaredCashMinor));
                _body.Children.Add(Ux.Group("pos-tips-badge", Ux.Caption(badge), badge));
            }
            // Reassigning identical text is skipped so typing is not disturbed.
            if (_amount.Text != st.Text) _amount.Text = st.Text;
            _amount.IsEnabled = !st.Busy;
            // WPF throws if an element that already has a logical parent is added to another
            // container, so the box is detached first.
            DetachAmount();
            _body.Children.Add(Ux.Labeled(PosAppStrings.ServiceTipsAmount, _amount));
        }
        if (st.Error is { } err) _body.Children.Add(Ux.Group("pos-tips-error", MoneyUx.ToneLine(err, BannerTone.Error, "Pos.Text.Caption", false), err));
        var actions = new List<System.Windows.UIElement>
        {
            Ux.Button(PosAppStrings.PosCancel, null, _model.Dismiss, ButtonKind.Quiet, !st.Busy),
        };
        // Clear is offered only when a positive cash amount is already declared.
        if (st.Shift is { DeclaredCashMinor: > 0 })
        {
            actions.Add(Ux.Button(PosAppStrings.ServiceTipsClear, Ux.Id("pos-tips-clear"), () => _model.ClearAsync(),
                ButtonKind.Normal, !st.Busy));
        }
        if (st.Shift is not null)
        {
            // While busy the Save label becomes an ellipsis and the button is disabled.
            actions.Add(Ux.Button(st.Busy ? "…" : PosAppStrings.ServiceTipsSave, Ux.Id("pos-tips-save"), () => _model.SaveAsync(),
                ButtonKind.Primary, !st.Busy));
        }
        _footer.Content = PosSheet.Actions([.. actions]);
    }

    private void DetachAmount()
    {
        // Only these three container kinds are handled; any other parent keeps the box.
        switch (_amount.Parent)
        {
            case Panel p: p.Children.Remove(_amount); break;
            case Decorator d: d.Child = null; break;
            case ContentControl c: c.Content = null; break;
        }
    }
}
