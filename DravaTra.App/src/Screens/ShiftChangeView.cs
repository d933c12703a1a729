/*
 * Shows the shift change sheet for a PosShiftChangeModel and keeps it in step with the model's
 * state. Attach creates the view on the first open state, refreshes it on each later change and
 * closes it when the state is no longer open. Typed text flows into the model and Refresh writes
 * state back into the boxes, each side acting only on a difference so the two never echo each
 * other. Enter and the footer's send button both call SubmitAsync, and only while a shift is
 * selected and no submit is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using DravaTra.App.Strings;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// The shift change sheet: the server's shifts are offered as a choice, new start / end times and a
/// reason are entered, and submitting sends the change.
/// </summary>
public sealed class ShiftChangeView : UserControl, IPosSheet
{
    private readonly PosShiftChangeModel _model;
    private readonly TextBox _start, _end, _reason;
    private readonly UIElement _fields;
    private readonly StackPanel _status = new(), _shifts = new(), _error = new();
    private readonly ContentControl _fieldsSlot = new() { IsTabStop = false, Focusable = false }, _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Signature of the chip strip last built; it starts null, so the first Refresh always builds
    /// the strip.
    /// </summary>
    private string? _shownShifts;

    private ShiftChangeView(PosShiftChangeModel model)
    {
        _model = model;
        _start = Ux.Input(Ux.Id("pos-shift-change-start"), PosAppStrings.ServiceShiftChangeStart, maxLength: 5);
        _end = Ux.Input(Ux.Id("pos-shift-change-end"), PosAppStrings.ServiceShiftChangeEnd, maxLength: 5);
        _reason = Ux.Input(Ux.Id("pos-shift-change-reason"), PosAppStrings.ServiceShiftChangeReason, maxLength: 500);
        // The comparison with state stops an echo: when Refresh copies state into the box, the
        // handler sees equal text and does not call the setter again.
        _start.TextChanged += (_, _) => { if (_start.Text != _model.State.Value.Start) { _model.SetStart(_start.Text ?? ""); } };
        _end.TextChanged += (_, _) => { if (_end.Text != _model.State.Value.End) { _model.SetEnd(_end.Text ?? ""); } };
        _reason.TextChanged += (_, _) => { if (_reason.Text != _model.State.Value.Reason) { _model.SetReason(_reason.Text ?? ""); } };
        _fields = Ux.Column(8,
            Ux.Split(Ux.Labeled(PosAppStrings.ServiceShiftChangeStart, _start), Ux.Labeled(PosAppStrings.ServiceShiftChangeEnd, _end)),
            Ux.Labeled(PosAppStrings.ServiceShiftChangeReason, _reason));
        var hint = Ux.Caption(PosAppStrings.ServiceShiftChangeHint);
        hint.Margin = new Thickness(0, 0, 0, 12);
        Content = PosSheet.Frame(
            PosAppStrings.ServiceShiftChangeTitle,
            Ux.Column(8, hint, _status, _shifts, _fieldsSlot, _error),
            model.Dismiss, "pos-shift-change-sheet", _footer);
        // Renders the current state at once, so the sheet is filled before any change event
        // arrives.
        Refresh(model.State.Value);
    }

    public static void Attach(PosShell shell, PosShiftChangeModel model)
    {
        ShiftChangeView? open = null;
        // Every state change is queued onto the shell's dispatcher, so the model may raise it from
        // any thread.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                if (open != null)
                {
                    // The field is cleared before the close, so any later not-open state finds
                    // nothing and the sheet is closed only once.
                    var view = open;
                    open = null;
                    shell.Close(view);
                }
                return;
            }
            if (open == null)
            {
                // One view serves the whole open spell; later states only refresh it.
                open = new ShiftChangeView(model);
                shell.Open(open, "shift-change", SheetPlacement.Center, 480);
            }
            open.Refresh(st);
        });
    }

    /// <summary>One submit at a time — the model says the same, the button sleeps with it.</summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        var st = _model.State.Value;
        // Enter is reported as handled even when no submit starts.
        if (st != null && st.Selected != null && !st.Busy)
        {
            _model.SubmitAsync();
        }
        return true;
    }

    public void OnClosed() => _model.Dismiss();

    private void Refresh(ShiftChangeUiState st)
    {
        var shifts = st.Shifts ?? Array.Empty<WorkShift>();
        _status.Children.Clear();
        if (st.Loading)
        {
            _status.Children.Add(Ux.Group("pos-shift-change-loading", Ux.Caption(PosAppStrings.ServiceShiftChangeLoading), PosAppStrings.ServiceShiftChangeLoading));
        }
        if (st.Empty is { } empty)
        {
            _status.Children.Add(Ux.Group("pos-shift-change-empty", Ux.Text(empty), empty));
        }
        if (shifts.Count > 0)
        {
            // Once shifts are offered, name whom the change is for.
            var who = PosAppStrings.ServiceShiftChangeFor(st.Name);
            _status.Children.Add(Ux.Group("pos-shift-change-who", Ux.Text(who), who));
        }
        // The choice strip — rebuilt only when the server's answer (or the selection) changed, so the
        // button the cashier is reading is never replaced under the pointer.
        var sig = $"{st.SelectedId}|{st.Busy}|{string.Join(",", shifts.Select(s => s.Id))}";
        if (sig != _shownShifts)
        {
            _shownShifts = sig;
            _shifts.Children.Clear();
            foreach (var sh in shifts)
            {
                var chip = Ux.Chip(ShiftChange.RowText(sh), sh.Id == st.SelectedId, Ux.Id("pos-shift-change-shift-" + sh.Id), () => _model.Select(sh.Id));
                chip.IsEnabled = !st.Busy;
                chip.Margin = new Thickness(0, 0, 0, 4);
                _shifts.Children.Add(chip);
            }
        }
        // The fields appear with the first shifts and stay, even if a later state brings no
        // shifts.
        if (shifts.Count > 0 && !ReferenceEquals(_fieldsSlot.Content, _fields))
        {
            _fieldsSlot.Content = _fields;
        }
        if (_start.Text != st.Start)
        {
            _start.Text = st.Start;
        }
        if (_end.Text != st.End)
        {
            _end.Text = st.End;
        }
        if (_reason.Text != st.Reason)
        {
            _reason.Text = st.Reason;
        }
        // While a submit runs, all three boxes are locked so the sent values cannot change under
        // it.
        _end.IsEnabled = _reason.IsEnabled = _start.IsEnabled = !st.Busy;
        _error.Children.Clear();
        if (st.Error is { } err)
        {
            _error.Children.Add(Ux.Group("pos-shift-change-error", MoneyUx.ToneLine(err, BannerTone.Error, "Pos.Text.Caption"), err));
        }
        // Cancel sleeps while busy, matching CanDismiss.
        var actions = new List<UIElement> { Ux.Button(PosAppStrings.PosCancel, null, _model.Dismiss, ButtonKind.Quiet, !st.Busy) };
        if (st.Selected != null)
        {
            // Busy relabels the button AND sleeps it — a double-press must not submit twice.
            actions.Add(Ux.Button(st.Busy ? "…" : PosAppStrings.ServiceShiftChangeSend, Ux.Id("pos-shift-change-submit"), () => _model.SubmitAsync(), ButtonKind.Primary, !st.Busy));
        }
        // The footer is rebuilt on every refresh, so the send button appears only with a
        // selection.
        _footer.Content = PosSheet.Actions([.. actions]);
    }
}
