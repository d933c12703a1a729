using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Card;

namespace DravaTra.App.Screens;

/// <summary>
/// Presents the card charge flow as a modal sheet. The content is a function
/// of <see cref="CardChargeFlow.State"/> and is re-rendered on each state
/// change.
///
/// The close box and escape run the view's dismiss action, except while the
/// view is <see cref="CardChargeSheetView.Locked"/>, when the sheet cannot be
/// dismissed.
/// </summary>
public sealed class CardChargeView : UserControl, IPosSheet
{
    /// <summary>
    /// Created only by Attach, which keeps at most one instance open per model.
    /// </summary>
    private readonly PosCardModel _model;
    private StackPanel _body = new();
    private readonly ContentControl _frame = new() { IsTabStop = false, Focusable = false };
    private CardChargeSheetView? _view;
    private Action? _primary;

    private CardChargeView(PosCardModel model)
    {
        _model = model;
        Content = _frame;
    }

    /// <summary>
    /// Watch <paramref name="model"/> and open/close the charge sheet with it.
    /// </summary>
    public static void Attach(PosShell shell, PosCardModel model)
    {
        // Captured by the handler, so it is the single open sheet for this model across state
        // changes.
        CardChargeView? open = null;
        model.Flow.State.Changed += state => shell.Dispatcher.BeginInvoke(() =>
        {
            // Runs on the shell's dispatcher because the flow may raise Changed from a background
            // thread.
            var view = CardChargeSheetState.View(state, shell.Session.Text);
            if (view is null)
            {
                // Nothing to show: close the sheet if it is open.
                if (open is not null)
                {
                    var gone = open;
                    open = null;
                    // Clearing the view before closing makes OnClosed find nothing to run, so
                    // closing because the flow ended does not also fire the dismiss action.
                    gone._view = null;
                    shell.Close(gone);
                }
                return;
            }
            // The sheet is opened once and then re-rendered in place on later states, rather than
            // reopened.
            if (open is null)
            {
                open = new CardChargeView(model);
                shell.Open(open, "card-charge", SheetPlacement.Center, 480);
            }
            open.Render(view);
        });
    }

    /// <summary>
    /// Dismissal is allowed when there is no view as well as when the view is unlocked.
    /// </summary>
    public bool CanDismiss => _view is not { Locked: true };

    public bool OnEnter()
    {
        // Returning false leaves Enter to the shell when no primary button is shown.
        if (_primary is null)
        {
            return false;
        }
        _primary();
        return true;
    }

    public void OnClosed()
    {
        var view = _view;
        if (view is not null && !view.Locked && view.DismissAction is { } action)
        {
            Run(action);
        }
    }

    private void Render(CardChargeSheetView view)
    {
        _view = view;
        // Reset so Enter does nothing when the new view has no primary button.
        _primary = null;
        // A fresh panel each render, since the previous one stays parented by the old frame.
        _body = new StackPanel();
        foreach (var line in view.Lines)
        {
            var tb = line.Small ? Ux.Caption(line.Text) : Ux.Text(line.Text, "Garvora.Text.Body");
            tb.Margin = new Thickness(0, 0, 0, 8);
            _body.Children.Add(LineId(line.TestId) is { } id ? Ux.Group(id, tb, line.Text) : tb);
        }
        if (view.Progress)
        {
            // A moving rule says "working" without claiming a duration or a
            // percentage.
            var bar = new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 8, 0, 8) };
            if (view.ProgressTestId is not null)
            {
                AutomationProperties.SetAutomationId(bar, Ux.Id("card-charge-progress"));
            }
            AutomationProperties.SetName(bar, view.Title);
            _body.Children.Add(bar);
        }
        var buttons = new List<UIElement>();
        // OrderBy is stable and false sorts first, so the primary button always ends up last in
        // the row; if several are primary, the last one is Enter's action.
        foreach (var button in view.Buttons.OrderBy(b => b.Primary))
        {
            // Copied into a local so each button's lambda keeps its own action.
            var action = button.Action;
            buttons.Add(Ux.Button(button.Label, ButtonId(button.TestId),
                () => Run(action), button.Primary ? ButtonKind.Primary : ButtonKind.Normal));
            if (button.Primary)
            {
                _primary = () => Run(action);
            }
        }
        _frame.Content = PosSheet.Frame(view.Title, _body, onClose: () =>
        {
            // Uses the view captured at this render, not the current field, so the close box
            // follows the state it was drawn for.
            if (!view.Locked && view.DismissAction is { } action)
            {
                Run(action);
            }
        }, actions: buttons.Count > 0 ? PosSheet.Actions(buttons.ToArray()) : null);
    }

    private void Run(CardChargeAction action)
    {
        var flow = _model.Flow;
        switch (action)
        {
            // The retry task is fired and not awaited; its result comes back through the flow's
            // state.
            case CardChargeAction.Retry: _ = _model.RetryAsync(); break;
            case CardChargeAction.UseOtherMethod: _model.OtherMethod(); break;
            case CardChargeAction.OperatorPaid: _model.OperatorResolves(true); break;
            case CardChargeAction.OperatorNotPaid: _model.OperatorResolves(false); break;
            case CardChargeAction.RecoveryApprove: flow.RecoveryOperatorPaid(); break;
            case CardChargeAction.RecoveryReject: flow.RecoveryOperatorNotPaid(); break;
            case CardChargeAction.RecoveryDismiss: flow.RecoveryDismissApproved(); break;
            case CardChargeAction.RecoveryHide: flow.HideRecovery(); break;
        }
    }

    private static string? ButtonId(string id) => id switch
    {
        "card-charge-retry" => Ux.Id("card-charge-retry"),
        "card-charge-other" => Ux.Id("card-charge-other"),
        "card-operator-paid" => Ux.Id("card-operator-paid"),
        "card-operator-not-paid" => Ux.Id("card-operator-not-paid"),
        "card-recovery-ok" => Ux.Id("card-recovery-ok"),
        "card-recovery-dismiss" => Ux.Id("card-recovery-dismiss"),
        _ => null,
    };

    /// <summary>
    /// Only the recovery prompt's tip lines carry an id; other text lines
    /// stay unnamed.
    /// </summary>
    private static string? LineId(string id) => id switch
    {
        "card-recovery-tip" => Ux.Id("card-recovery-tip"),
        "card-recovery-tip-unknown" => Ux.Id("card-recovery-tip-unknown"),
        _ => null,
    };
}
