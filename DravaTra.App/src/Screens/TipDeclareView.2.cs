/*
 * Shows a modal sheet where the cashier enters the cash tip amount for the current shift, saves
 * it, or clears an earlier declaration. The static Attach subscribes to the model's state. On the
 * shell's dispatcher it creates one view when the state turns open, refreshes that view on every
 * later change, and closes it when the state turns closed. The text box writes back through
 * SetText, and Refresh writes the model's text into the box only when the two differ, so they do
 * not feed each other in a loop. Enter and the footer buttons call the model's SaveAsync,
 * ClearAsync and Dismiss, and closing the sheet also calls Dismiss.
 */
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Tips declaration — declares how much of this shift's 服务费 is cash in the
/// drawer, or clears an earlier declaration.
///
/// The view binds its <see cref="PosTipDeclareModel"/> and opens or closes
/// itself with the shell on <see cref="PosTipDeclareModel.State"/>.
/// A modal sheet: <c>CanDismiss = false</c> while busy.
/// </summary>
public sealed class TipDeclareView : UserControl, IPosSheet
{
    readonly PosTipDeclareModel _model;
    readonly TextBox _amount;
    readonly StackPanel _body = new();
    /// <summary>
    /// The footer is neither a tab stop nor focusable, so keyboard focus moves straight to the
    /// buttons placed inside it.
    /// </summary>
    readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    TipDeclareView(PosTipDeclareModel model)
    {
        _model = model;
        _amount = Ux.Input(Ux.Id("pos-tips-amount"), PosAppStrings.ServiceTipsAmount);
        _amount.TextChanged += (_, _) =>
        {
            // Refresh assigns _amount.Text, which raises this handler; without the comparison,
            // every state update would call SetText again with the same text.
            if (_amount.Text != _model.State.Value.Text) _model.SetText(_amount.Text ?? "");
        };

        var hint = Ux.Caption(PosAppStrings.ServiceTipsHint);
        hint.Margin = new Thickness(0, 0, 0, 12);
        var stack = Ux.Column(8, hint, _body);

        Content = PosSheet.Frame(PosAppStrings.ServiceTipsTitle, stack,
            onDismiss: model.Dismiss, automationId: "pos-tips-sheet", footer: _footer);

        Refresh(model.State.Value);
    }

    public static void Attach(PosShell shell, PosTipDeclareModel model)
    {
        // The closure keeps the one view currently shown, so repeated open states refresh that
        // view instead of stacking new sheets.
        TipDeclareView? open = null;
        model.State.Changed += st =>
            shell.Dispatcher.BeginInvoke(() =>
            {
                if (!st.Open)
                {
                    // The field is cleared before Close; the close then reaches OnClosed, which
                    // calls Dismiss on the model.
                    if (open is { } view) { open = null; shell.Close(view); }
                    return;
                }
                if (open is null)
                {
                    open = new TipDeclareView(model);
                    shell.Open(open, "tips-declare", SheetPlacement.Center, maxWidth: 480);
                }
                open.Refresh(st);
            });
    }

    /// <summary>Busy swallows the backdrop and Esc.</summary>
    public bool CanDismiss => !_model.State.Value.Busy;

    public bool OnEnter()
    {
        var st = _model.State.Value;
        // Enter saves only when a shift is loaded and no operation is running; otherwise the key
        // does nothing.
        if (st is { Shift: not null, Busy: false }) _model.SaveAsync();
        return true;
    }

    public void OnClosed() => _model.Dismiss();

    /// <summary>Rebuild the whole sheet from the current state. Tips have no
    /// scroll position or list-local state worth preserving.</summary>
    void Refresh(TipDeclareUiState st)
    {
        // The body is rebuilt, but the same _amount box is added back each time, so its caret and
        // typed text survive a refresh.
        _body.Children.Clear();

        if (st.Loading)
            _body.Children.Add(Ux.Group(
                "pos-tips-loading",
                Ux.Caption(PosAppStrings.ServiceTipsLoading),
                PosAppStrings.ServiceTipsLoading));

        var shift = st.Shift;
        if (shift is not null)
        {
            var who = PosAppStrings.ServiceTipsShiftOf(st.Name, st.ShiftDate);
            _body.Children.Add(Ux.Group(
                "pos-tips-shift",
                Ux.Text(who, "Garvora.Text.Body", paragraph: true),
                who));

            // The badge appears only for a positive declared amount; a value of 0 shows neither
            // the badge nor the Clear button.
            if (shift.DeclaredCashMinor > 0)
            {
                var badge = $"💵 {PosAppStrings.ServiceTipsDeclared(ShiftTips.MajorText(shift.DeclaredCashMinor))}";
                _body.Children.Add(Ux.Group("pos-tips-badge", Ux.Caption(badge), badge));
            }

            // This is the same echo guard as in the TextChanged handler, seen from the other
            // direction.
            if (_amount.Text != st.Text) _amount.Text = st.Text;
            _amount.IsEnabled = !st.Busy;
            _body.Children.Add(Ux.Labeled(PosAppStrings.ServiceTipsAmount, _amount));
        }

        if (st.Error is { } error)
            _body.Children.Add(Ux.Group("pos-tips-error", Ux.Caption(error), error));

        var buttons = new List<UIElement>
        {
            Ux.Button(PosAppStrings.PosCancel, onClick: _model.Dismiss, enabled: !st.Busy)
        };
        // Clear is offered only when something positive is already declared, because there would
        // be nothing to clear otherwise.
        if (shift is { DeclaredCashMinor: > 0 })
            buttons.Add(Ux.Button(PosAppStrings.ServiceTipsClear, Ux.Id("pos-tips-clear"),
                () => _model.ClearAsync(), enabled: !st.Busy));
        if (shift is not null)
            buttons.Add(Ux.Button(st.Busy ? "…" : PosAppStrings.ServiceTipsSave,
                Ux.Id("pos-tips-save"), () => _model.SaveAsync(), ButtonKind.Primary, !st.Busy));

        _footer.Content = PosSheet.Actions(buttons.ToArray());
    }
}
