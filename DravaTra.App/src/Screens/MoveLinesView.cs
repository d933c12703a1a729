/*
 * Shows a modal sheet for moving selected quantities of bill lines to an open bill or a free
 * table. Attach ties the sheet's lifetime to the model's state stream: a non-null state opens the
 * sheet or updates it, and a null state closes it. Each notification is marshalled to the UI
 * dispatcher. Every change, whether a new state, a quantity step or a target pick, rebuilds the
 * whole body and footer from _ui and the shared _sel selection. Confirm passes the selected line
 * refs and the target to the model.
 */
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>Move lines to another bill or free table.</summary>
public sealed class MoveLinesView : UserControl, IPosSheet
{
    private readonly TakingMoveLines _model;
    private readonly MoveSelection _sel = new();
    private readonly ContentControl _body = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Starts with an empty state so CanDismiss and Render have something to read before the first
    /// notification arrives.
    /// </summary>
    private MoveLinesUi _ui = new();

    private MoveLinesView(TakingMoveLines model)
    {
        _model = model;
        TextBlock hint = Ux.Caption(PosAppStrings.MoveLinesHint);
        hint.Margin = new Thickness(0, 0, 0, 8);
        Content = PosSheet.Frame(
            PosAppStrings.MoveLinesTitle,
            Ux.Column(0, hint, _body),
            Dismiss,
            "pos-move-lines-sheet",
            footer: _footer,
            isModal: true,
            dimBackdrop: true);
    }

    public static void Attach(PosShell shell, TakingMoveLines model)
    {
        // Captured by the handler below and shared across all notifications, so at most one sheet
        // is open per Attach call.
        MoveLinesView? open = null;
        model.State.Changed += ui => shell.Dispatcher.BeginInvoke(
            () =>
            {
                if (ui is null)
                {
                    if (open is not null)
                    {
                        MoveLinesView view = open;
                        // Cleared before Close, so a null notification raised while the sheet is
                        // closing, or arriving later, finds no view and does not close it twice.
                        open = null;
                        shell.Close(view);
                    }

                    return;
                }

                if (open is null)
                {
                    open = new MoveLinesView(model);
                    shell.Open(open, "move-lines", SheetPlacement.Right, 560);
                }

                // Render reads _ui, so the new state must be stored before the rebuild.
                open._ui = ui;
                open.Render();
            });
    }

    /// <summary>
    /// Blocks closing the sheet while a move is in flight.
    /// </summary>
    public bool CanDismiss => !_ui.Busy;

    /// <summary>
    /// Enter always counts as handled, even when Confirm does nothing because the selection is
    /// incomplete.
    /// </summary>
    public bool OnEnter()
    {
        Confirm();
        return true;
    }

    public void OnClosed()
    {
        _model.Dismiss();
    }

    private void Dismiss() => _model.Dismiss();

    private void Confirm()
    {
        // Requires both a valid selection and a chosen target; the pattern also binds the target
        // for the call.
        if (_sel.CanConfirm(_ui) && _sel.Target is { } target)
        {
            // The task is not awaited, so this view does not see its outcome or its errors
            // directly.
            _ = _model.ConfirmAsync(_sel.Refs, target, CancellationToken.None);
        }
    }

    private void Render()
    {
        StackPanel column = new();
        string? error = _ui.Error;
        if (error is not null)
        {
            column.Children.Add(Ux.Banner(error, BannerTone.Error, Ux.Id("pos-move-lines-error")));
        }

        if (_ui.Loading)
        {
            column.Children.Add(new LoadingBox());
        }
        else
        {
            column.Children.Add(Heading(PosAppStrings.MoveLinesLines));
            foreach (MovableLine line in _ui.Lines)
            {
                column.Children.Add(LineRow(line));
            }

            column.Children.Add(Heading(PosAppStrings.MoveLinesTarget));
            MoveTargets targets = _ui.Targets;
            // The message appears only when both lists are empty; each non-empty list then gets
            // its own captioned section.
            if (targets.OpenBills.Count == 0 && targets.FreeTables.Count == 0)
            {
                column.Children.Add(Ux.Muted(PosAppStrings.MoveLinesNoTargets));
            }

            if (targets.OpenBills.Count > 0)
            {
                column.Children.Add(Ux.Caption(PosAppStrings.MoveLinesOpenBills));
                foreach (MoveTarget.Order order in targets.OpenBills)
                {
                    // The "o-" and "t-" prefixes keep a bill's automation ID distinct from a
                    // table's, even when their ids are equal.
                    column.Children.Add(TargetRow(order.Label, order, "pos-move-target-o-" + order.OrderId));
                }
            }

            if (targets.FreeTables.Count > 0)
            {
                column.Children.Add(Ux.Caption(PosAppStrings.MoveLinesFreeTables));
                foreach (MoveTarget.Table table in targets.FreeTables)
                {
                    column.Children.Add(TargetRow(table.Name, table, "pos-move-target-t-" + table.Id));
                }
            }
        }

        _body.Content = column;
        // The enabled state is captured at render time, which is why every selection change calls
        // Render again.
        Button confirm = Ux.Button(
            PosAppStrings.MoveLinesConfirm,
            Ux.Id("pos-move-lines-confirm"),
            Confirm,
            ButtonKind.Primary,
            _sel.CanConfirm(_ui));
        Button cancel = Ux.Button(
            PosAppStrings.MoveLinesCancel,
            Ux.Id("pos-move-lines-cancel"),
            Dismiss,
            enabled: !_ui.Busy);
        _footer.Content = PosSheet.Actions(cancel, confirm);
    }

    private static TextBlock Heading(string text)
    {
        TextBlock block = Ux.Section(text);
        block.Margin = new Thickness(0, 12, 0, 4);
        return block;
    }

    private UIElement LineRow(MovableLine l)
    {
        StackPanel label = new() { VerticalAlignment = VerticalAlignment.Center };
        label.Children.Add(Ux.Text(l.Name));
        StackPanel caption = Ux.Row(Ux.Caption("× " + MoveSelection.Format(l.Quantity)));
        if (l.Sent)
        {
            TextBlock sent = Ux.Text(
                PosAppStrings.MoveLinesSentTag,
                "Garvora.Text.Caption",
                Ux.Rgb(0xB45309, 1),
                false,
                true);
            sent.Margin = new Thickness(8, 0, 0, 0);
            caption.Children.Add(sent);
        }

        label.Children.Add(caption);
        Button dec = Ux.Button(
            "−",
            Ux.Id("pos-move-dec-" + l.LineId),
            () => Step(l, -1),
            enabled: _sel.CanDec(l) && !_ui.Busy);
        dec.MinWidth = 48;
        // Shows the quantity chosen for moving, taken from _sel, not the line's own quantity.
        TextBlock qty = Ux.Text(MoveSelection.Format(_sel.Of(l.LineId)), "Garvora.Text.Body", null, true, false);
        qty.Width = 44;
        qty.TextAlignment = TextAlignment.Center;
        qty.VerticalAlignment = VerticalAlignment.Center;
        Button inc = Ux.Button(
            "+",
            Ux.Id("pos-move-inc-" + l.LineId),
            () => Step(l, 1),
            enabled: _sel.CanInc(l) && !_ui.Busy);
        inc.MinWidth = 48;
        // Wrapping the quantity in a named group gives assistive technology its current text as a
        // name.
        DockPanel row = Ux.Split(label, Ux.Row(dec, Ux.Group("pos-move-qty-" + l.LineId, qty, qty.Text), inc));
        row.Margin = new Thickness(0, 4, 0, 4);
        return Ux.Group("pos-move-line-" + l.LineId, row, l.Name);
    }

    private void Step(MovableLine l, int delta)
    {
        // Mutates the shared selection, then rebuilds everything, so the button enabled states and
        // the confirm state follow the new quantity.
        _sel.Step(l, delta);
        Render();
    }

    private UIElement TargetRow(string label, MoveTarget target, string testId)
    {
        RadioButton radio = new()
        {
            Content = label,
            GroupName = "move-target",
            IsChecked = Equals(_sel.Target, target),
            MinHeight = 48,
            VerticalContentAlignment = VerticalAlignment.Center,
            IsEnabled = !_ui.Busy,
        };
        AutomationProperties.SetAutomationId(radio, testId);
        AutomationProperties.SetName(radio, label);
        // The handler is attached after IsChecked is set, so building a pre-checked row does not
        // fire it and trigger a nested render.
        radio.Checked += (_, _) =>
        {
            _sel.Target = target;
            Render();
        };
        return radio;
    }
}
