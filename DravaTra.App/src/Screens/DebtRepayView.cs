/*
 * Shows a sheet where the user picks a guest who owes a balance, then enters and confirms a
 * repayment. The model pushes a DebtRepayUi snapshot through Render. Every later change rebuilds
 * the body and footer in Rerender from that snapshot plus the view's own fields: the search text,
 * the picked guest, the method chip and any local validation error. The two text boxes live as
 * long as the sheet and are moved into new wrappers on each rebuild, so their text survives.
 * Confirm validates through PosStandaloneSale.RepayError before passing guest, amount and method
 * to ConfirmDebtRepayAsync. Nothing is drawn until the first Render supplies a snapshot.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>The repay sheet: pick a guest with a balance, enter the amount
/// (prefilled with the owed balance), pick a method, confirm.</summary>
internal sealed class DebtRepayView : UserControl, IPosSheet
{
    private readonly PosStandaloneSale _model;
    /// <summary>
    /// Created once and kept for the sheet's life; Rerender detaches and re-adds it instead of
    /// building a new box, so the typed filter stays.
    /// </summary>
    private readonly TextBox _search = Ux.Input(Ux.Id("pos-debt-repay-search"),
        PosAppStrings.StoredValueDebtSearchPlaceholder);

    private readonly TextBox _amount = Ux.Input(Ux.Id("pos-debt-repay-amount"),
        PosAppStrings.StoredValueDebtRepayAmountLabel, "", false, true);

    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Latest snapshot from the model; while it is null, Rerender returns without drawing anything.
    /// </summary>
    private DebtRepayUi? _ui;
    /// <summary>
    /// Null means the guest-list stage; non-null means the amount stage for that guest.
    /// </summary>
    private Money.DebtBalance? _selected;
    /// <summary>
    /// Starts as "cash", is replaced by the method chips, and survives rebuilds until it is passed
    /// to ConfirmDebtRepayAsync.
    /// </summary>
    private string _method = "cash";
    /// <summary>
    /// Validation message produced here; in the amount stage it takes precedence over ui.Error, and
    /// typing in the amount box or picking a guest clears it.
    /// </summary>
    private string? _localError;

    public DebtRepayView(PosStandaloneSale model)
    {
        _model = model;
        _search.TextChanged += (_, _) =>
        {
            // Focus is read before Rerender because detaching the box from its wrapper drops
            // keyboard focus.
            var hadFocus = _search.IsKeyboardFocusWithin;
            Rerender();
            // Rerender moves the box into a new wrapper, so focus is queued back to it.
            if (hadFocus) _ = Dispatcher.BeginInvoke(() => _search.Focus());
        };
        _amount.TextChanged += (_, _) =>
        {
            // Typing an amount rebuilds only when a local error needs clearing, so normal typing
            // never detaches the amount box and never loses its focus.
            if (_localError is null) return;
            _localError = null;
            Rerender();
        };
        Content = PosSheet.Frame(PosAppStrings.StoredValueDebtRepayTitle, _body,
            model.DismissDebtRepay, "pos-debt-repay-sheet", footer: _footer);
        Loaded += (_, _) => _search.Focus();
    }

    /// <summary>
    /// A null snapshot counts as not busy; dismissal is blocked while the snapshot is busy or the
    /// model reports the card as busy.
    /// </summary>
    public bool CanDismiss => _ui is not { Busy: true } && !_model.CardBusy;
    public void OnClosed() => _model.DismissDebtRepay();

    public bool OnBack()
    {
        // In the amount stage, Back returns to the list instead of closing; false lets the caller
        // handle Back as usual.
        if (_selected is not null and var s && _ui is not { Busy: true })
        {
            Pick(null);
            return true;
        }

        return false;
    }

    public void Render(DebtRepayUi ui)
    {
        _ui = ui;
        Rerender();
    }

    private void Pick(Money.DebtBalance? guest)
    {
        _selected = guest;
        _localError = null;
        // Prefills the amount with the full owed balance, so confirming unchanged repays
        // everything.
        if (guest is not null) _amount.Text = StandaloneSaleViews.Plain(guest.Balance);
        Rerender();
        // Focus is queued on the dispatcher so it runs after the rebuild has re-added the target
        // box: the search box when going back, the amount box after a pick.
        _ = Dispatcher.BeginInvoke(() => (guest is null ? _search : _amount).Focus());
    }

    public bool OnEnter()
    {
        // Returns true even in the list stage, so Enter is always consumed and never reaches the
        // sheet's host.
        if (_selected is not null) Confirm();
        return true;
    }

    private void Confirm()
    {
        var guest = _selected;
        var ui = _ui;
        // Needs a picked guest and a snapshot that is present and not busy, which blocks a second
        // confirm while a request runs.
        if (guest is null || ui is not { Busy: false }) return;
        var amount = StandaloneSaleViews.ParseAmount(_amount.Text);
        // Checks the parsed amount against this guest's balance; a message stops the request and
        // is shown instead.
        _localError = PosStandaloneSale.RepayError(amount, guest.Balance);
        if (_localError is not null)
        {
            Rerender();
            return;
        }

        // The task is not awaited here; the view only learns the outcome from a later Render.
        _ = _model.ConfirmDebtRepayAsync(new Money.DebtGuest(guest.Phone, guest.Name), amount, _method);
    }

    private void Rerender()
    {
        if (_ui is not { } ui) return;
        // A WPF element can have only one parent, and these boxes sit inside wrappers such as
        // Ux.Wide and Ux.Labeled rather than directly in _body, so they are detached before new
        // wrappers are built.
        Detach(_search);
        Detach(_amount);
        _body.Children.Clear();
        if (_selected is not { } guest)
        {
            _body.Children.Add(Ux.Wide(_search, 8));
            if (ui.Loading) _body.Children.Add(MoneyUx.Busy());
            else
            {
                // A null debtor list is treated as empty.
                var matches = Money.Debts.Matches(ui.Debtors ?? [], _search.Text, 8);
                // The same caption covers both an empty debtor list and a filter with no hits.
                if (matches.Count == 0)
                    _body.Children.Add(Ux.Caption(PosAppStrings.StoredValueDebtNoDebtors));
                foreach (var d in matches)
                {
                    var row = Ux.Split(
                        Ux.Column(0, Ux.Text(d.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body"),
                            Ux.Caption("+" + d.Phone)),
                        MoneyUx.Amount(Ux.Price(d.Balance, ui.Currency), "LineTotal"));
                    // The lambda captures this row's debtor, so each card picks its own guest.
                    var phone = d;
                    var track = (d.Name ?? PosAppStrings.StoredValueDebtNoName) + " +" + d.Phone;
                    var card = Ux.CardButton(row, Ux.Id($"pos-debt-repay-guest-{d.Phone}"), track,
                        () => Pick(phone));
                    card.Margin = new Thickness(0, 6, 0, 0);
                    _body.Children.Add(card);
                }
            }

            // The list stage shows only the model's error, because _localError is always cleared
            // when returning to the list.
            if (ui.Error is not null) _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-debt-repay-error"), ui.Error));
            _footer.Content = PosSheet.Actions(Ux.Button(PosAppStrings.PosCancel, null, _model.DismissDebtRepay, ButtonKind.Quiet, enabled: !ui.Busy));
            return;
        }

        _body.Children.Add(Ux.Split(
            Ux.Column(0, Ux.Text(guest.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body", bold: true),
                Ux.Caption("+" + guest.Phone)),
            Ux.Button(PosAppStrings.StoredValueDebtChangeGuest, Ux.Id("pos-debt-repay-change"), () => Pick(null),
                ButtonKind.Normal, enabled: !ui.Busy)));
        var balance = MoneyUx.Numeric(
            Ux.Text($"{PosAppStrings.StoredValueDebtBalanceLabel}: {Ux.Price(guest.Balance, ui.Currency)}", "Garvora.Text.Body"));
        balance.Margin = new Thickness(0, 4, 0, 8);
        _body.Children.Add(balance);
        _amount.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtRepayAmountLabel, _amount));
        _body.Children.Add(StandaloneSaleViews.MethodChips(_method, !ui.Busy, m => { _method = m; Rerender(); }));
        // A local validation message hides any model error until it is cleared.
        var err = _localError ?? ui.Error;
        if (err is not null) _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-debt-repay-error"), err));
        if (ui.Busy) _body.Children.Add(MoneyUx.Busy());
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.DismissDebtRepay, ButtonKind.Quiet, enabled: !ui.Busy),
            Ux.Button(PosAppStrings.StoredValueDebtRepayConfirm, Ux.Id("pos-debt-repay-confirm"), Confirm, ButtonKind.Critical, enabled: !ui.Busy));
    }

    // Removes the element from whichever parent currently holds it, so it can be re-added.
    private static void Detach(FrameworkElement el)
    {
        // A null parent or any other parent type matches no case and is left alone.
        switch (el.Parent as DependencyObject)
        {
            case Panel p: p.Children.Remove(el); break;
            case Decorator d: d.Child = null; break;
            case ContentControl cc: cc.Content = null; break;
        }
    }
}
