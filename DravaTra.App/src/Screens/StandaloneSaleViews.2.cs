/*
 * Three WPF sheets for a POS shell: a debt repayment sheet, a gift card sale sheet and a station
 * set picker. The first two share a PosStandaloneSale model and keep only a little local state:
 * the chosen guest, the payment method and a local validation error. Whenever the model pushes a
 * new UI record through Render, or a local input changes, they rebuild their body and footer from
 * scratch. Confirm checks the input locally and passes the sale to the model's async confirm
 * method, whose progress and outcome come back through Render as Busy, Error or Issued.
 * StationSetView is built only by Attach, which follows the model's state and opens, refreshes or
 * closes a single sheet instance on the shell's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// 단독 판매 시트들(외상 회수 / 상품권 판매) — 인쇄 없이 완료 = 닫기.
/// </summary>
internal sealed class DebtRepayView : UserControl, IPosSheet
{
    private readonly PosStandaloneSale _model;
    private readonly TextBox _search;
    private readonly TextBox _amount;
    /// <summary>
    /// Rebuilt on every Rerender; the footer container is not focusable, so Tab moves between its
    /// buttons instead of stopping on the container.
    /// </summary>
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Latest record from Render; while it is null, Rerender draws nothing.
    /// </summary>
    private DebtRepayUi? _ui;
    /// <summary>
    /// Null means the guest search list is shown; a value means the amount entry step for that
    /// guest.
    /// </summary>
    private DebtBalance? _selected;
    /// <summary>
    /// Set by the method chips; because it is a field, the choice survives each rebuild.
    /// </summary>
    private string _method = "cash";
    /// <summary>
    /// Validation message from Confirm; it is shown in place of ui.Error and cleared by Pick or by
    /// editing the amount.
    /// </summary>
    private string? _localError;

    public DebtRepayView(PosStandaloneSale model)
    {
        _model = model;
        // The text boxes are created once and reused in every rebuild, so typed text survives;
        // Rerender detaches them before re-adding them.
        _search = Ux.Input(Ux.Id("pos-debt-repay-search"), PosAppStrings.StoredValueDebtSearchPlaceholder, "");
        _search.TextChanged += (_, _) => Rerender();
        _amount = Ux.Input(Ux.Id("pos-debt-repay-amount"), PosAppStrings.StoredValueDebtRepayAmountLabel, "", decimals: true);
        // Rebuilds only when there is an error to clear, so ordinary typing in the amount box does
        // not rebuild the sheet.
        _amount.TextChanged += (_, _) => { if (_localError is not null) { _localError = null; Rerender(); } };
        Content = PosSheet.Frame(
            PosAppStrings.StoredValueDebtRepayTitle, _body, model.DismissDebtRepay,
            "pos-debt-repay-sheet", _footer);
        Loaded += (_, _) => _search.Focus();
    }

    /// <summary>
    /// True before the first Render, because a null _ui makes the first test pass; otherwise it
    /// blocks closing while busy or while the card is busy.
    /// </summary>
    public bool CanDismiss => _ui?.Busy != true && !_model.CardBusy;
    public void OnClosed() => _model.DismissDebtRepay();

    public bool OnBack()
    {
        // Returns false so the shell handles Back when no guest is chosen or a repayment is
        // running; otherwise it steps back to the guest list.
        if (_selected is null || _ui?.Busy == true) return false;
        Pick(null);
        return true;
    }

    public bool OnEnter()
    {
        // 손님을 고르기 전에는 엔터를 삼킨다.
        if (_selected is not null) Confirm();
        return true;
    }

    public void Render(DebtRepayUi ui)
    {
        _ui = ui;
        Rerender();
    }

    private void Pick(DebtBalance? guest)
    {
        _selected = guest;
        _localError = null;
        // The amount is prefilled with the guest's full balance.
        if (guest is not null) _amount.Text = StandaloneSaleViews.Plain(guest.Balance);
        Rerender();
        // Focus is queued on the dispatcher so it runs after the rebuilt tree is in place: the
        // search box when going back, the amount box after a pick.
        Dispatcher.BeginInvoke(() => (guest is null ? _search : _amount).Focus());
    }

    private void Confirm()
    {
        // Needs both a chosen guest and a UI record that is not busy.
        if (_selected is not { } guest || _ui is not { Busy: false }) return;
        var amount = StandaloneSaleViews.ParseAmount(_amount.Text);
        // A null result from RepayError means the amount is accepted for this balance; any message
        // stops the call and is shown.
        _localError = PosStandaloneSale.RepayError(amount, guest.Balance);
        if (_localError is not null) { Rerender(); return; }
        // Not awaited; the outcome reaches the sheet through Render.
        _model.ConfirmDebtRepayAsync(new DebtGuest(guest.Phone, guest.Name), amount, _method);
    }

    private void Rerender()
    {
        if (_ui is not { } ui) return;
        // A WPF element can have only one logical parent, so the reused text boxes must leave
        // their old wrappers before new wrappers take them.
        Detach(_search);
        Detach(_amount);
        _body.Children.Clear();

        if (_selected is not { } sel)
        {
            _body.Children.Add(Ux.Wide(_search, 8));
            if (ui.Loading)
            {
                _body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 8, 0, 0) });
            }
            else
            {
                // Null Debtors counts as an empty list, and at most 8 matches are shown.
                var matches = Debts.Matches(ui.Debtors ?? [], _search.Text, 8);
                if (matches.Count == 0) _body.Children.Add(Ux.Caption(PosAppStrings.StoredValueDebtNoDebtors));
                foreach (var guest in matches)
                {
                    var row = Ux.Split(
                        Ux.Column(0,
                            Ux.Text(guest.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body"),
                            Ux.Caption("+" + guest.Phone)),
                        Ux.Text(Ux.Price(guest.Balance, ui.Currency), "Garvora.Text.Body", bold: true));
                    // The test id and accessible name both include the phone number, so rows stay
                    // distinct when names repeat or are missing.
                    var card = Ux.CardButton(row, Ux.Id("pos-debt-repay-guest-" + guest.Phone),
                        (guest.Name ?? PosAppStrings.StoredValueDebtNoName) + " +" + guest.Phone,
                        () => Pick(guest));
                    card.Margin = new Thickness(0, 6, 0, 0);
                    _body.Children.Add(card);
                }
            }
            // In list mode only the model's lookup error applies; the local error belongs to the
            // amount step.
            if (ui.Error is { } lookupError)
                _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-debt-repay-error"), lookupError));
            // List mode offers only Cancel; confirming is possible only after a guest is picked.
            _footer.Content = PosSheet.Actions(Ux.Button(PosAppStrings.PosCancel, null, _model.DismissDebtRepay, enabled: !ui.Busy));
            return;
        }

        _body.Children.Add(Ux.Split(
            Ux.Column(0,
                Ux.Text(sel.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body", bold: true),
                Ux.Caption("+" + sel.Phone)),
            Ux.Button(PosAppStrings.StoredValueDebtChangeGuest, Ux.Id("pos-debt-repay-change"), () => Pick(null), enabled: !ui.Busy)));
        var balance = Ux.Text(PosAppStrings.StoredValueDebtBalanceLabel + ": " + Ux.Price(sel.Balance, ui.Currency), "Garvora.Text.Body");
        balance.Margin = new Thickness(0, 4, 0, 8);
        _body.Children.Add(balance);
        _amount.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtRepayAmountLabel, _amount));
        _body.Children.Add(StandaloneSaleViews.MethodChips(_method, !ui.Busy, m => { _method = m; Rerender(); }));
        // A local validation error takes precedence over the model's error.
        if ((_localError ?? ui.Error) is { } error)
            _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-debt-repay-error"), error));
        if (ui.Busy)
            _body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 8, 0, 0) });
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.DismissDebtRepay, enabled: !ui.Busy),
            Ux.Button(PosAppStrings.StoredValueDebtRepayConfirm, Ux.Id("pos-debt-repay-confirm"), Confirm,
                ButtonKind.Primary, !ui.Busy));
    }

    /// <summary>
    /// Clears the element from a panel, decorator or content parent; a parent of any other kind
    /// keeps it.
    /// </summary>
    private static void Detach(FrameworkElement el)
    {
        switch (el.Parent)
        {
            case Panel panel: panel.Children.Remove(el); break;
            case Decorator decorator: decorator.Child = null; break;
            case ContentControl content: content.Content = null; break;
        }
    }
}

internal sealed class GiftCardSaleView : UserControl, IPosSheet
{
    private readonly PosStandaloneSale _model;
    private readonly TextBox _amount;
    private readonly TextBox _email;
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Null until the first Render; its Issued value switches the sheet to the result view.
    /// </summary>
    private GiftCardSaleUi? _ui;
    private string _method = "cash";
    private string? _localError;

    public GiftCardSaleView(PosStandaloneSale model)
    {
        _model = model;
        _amount = Ux.Input(Ux.Id("pos-gc-sale-amount"), PosAppStrings.StoredValueGcSaleAmountLabel, "", decimals: true);
        _amount.TextChanged += (_, _) => { if (_localError is not null) { _localError = null; Rerender(); } };
        _email = Ux.Input(Ux.Id("pos-gc-sale-email"), PosAppStrings.StoredValueGcSaleEmailLabel, "");
        // Every edit rebuilds the sheet, because the email hint appears only while the trimmed
        // email is non-empty.
        _email.TextChanged += (_, _) => Rerender();
        Content = PosSheet.Frame(
            PosAppStrings.StoredValueGcSellTitle, _body, model.DismissGiftCardSale,
            "pos-gc-sale-sheet", _footer);
        Loaded += (_, _) => _amount.Focus();
    }

    /// <summary>
    /// Closing is blocked while a sale or a card payment is in progress.
    /// </summary>
    public bool CanDismiss => _ui?.Busy != true && !_model.CardBusy;
    public void OnClosed() => _model.DismissGiftCardSale();

    /// <summary>
    /// Always returns true; before a sale, Enter means confirm.
    /// </summary>
    public bool OnEnter()
    {
        // 성공 뒤 엔터는 "완료"다.
        if (_ui?.Issued is not null) _model.DismissGiftCardSale();
        else Confirm();
        return true;
    }

    public void Render(GiftCardSaleUi ui)
    {
        _ui = ui;
        Rerender();
    }

    private void Confirm()
    {
        var ui = _ui;
        // No new sale starts once one is running or a card has been issued.
        if (ui is null || ui.Busy || ui.Issued is not null) return;
        var amount = StandaloneSaleViews.ParseAmount(_amount.Text);
        // Any amount that is not greater than zero is rejected locally, and the model is not
        // called.
        if (!(amount > 0))
        {
            _localError = PosAppStrings.StoredValueGcSaleAmountRequired;
            Rerender();
            return;
        }
        // A blank or whitespace-only email is passed as null.
        var email = _email.Text.Trim();
        _model.ConfirmGiftCardSaleAsync(amount, _method, email.Length > 0 ? email : null);
    }

    private void Rerender()
    {
        if (_ui is not { } ui) return;
        Detach(_amount);
        Detach(_email);
        _body.Children.Clear();
        // After issue, the inputs and Cancel are replaced by the code and a single Done button.
        if (ui.Issued is { } issued)
        {
            _body.Children.Add(Ux.Text(issued.Emailed ? PosAppStrings.StoredValueGcSaleIssuedEmailed : PosAppStrings.StoredValueGcSaleIssued));
            var codeTitle = Ux.Section(PosAppStrings.StoredValueGcCouponCode);
            codeTitle.Margin = new Thickness(0, 12, 0, 0);
            _body.Children.Add(codeTitle);
            // A read-only, borderless TextBox shows the code so it can be selected and copied,
            // unlike a plain text block.
            var code = new TextBox { Text = issued.Code, IsReadOnly = true, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            code.FontFamily = new FontFamily("Consolas");
            code.FontSize = 26;
            code.FontWeight = FontWeights.Bold;
            _body.Children.Add(Ux.Group("pos-gc-sale-code", code, issued.Code));
            _body.Children.Add(Ux.Text(PosAppStrings.StoredValueGcCouponAmount + ": " + Ux.Price(issued.Amount, ui.Currency)));
            var once = Ux.Caption(PosAppStrings.StoredValueGcCodeOnceWarning);
            once.Foreground = Ux.Rgb(0xb91c1c);
            once.Margin = new Thickness(0, 8, 0, 0);
            _body.Children.Add(once);
            _footer.Content = PosSheet.Actions(
                Ux.Button(PosAppStrings.StoredValueGcSaleDone, Ux.Id("pos-gc-sale-done"), _model.DismissGiftCardSale, ButtonKind.Primary));
            return;
        }
        // Both inputs are locked while the sale runs.
        _amount.IsEnabled = _email.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcSaleAmountLabel, _amount));
        _body.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcSaleEmailLabel, _email));
        if (_email.Text.Trim().Length > 0)
            _body.Children.Add(Ux.Caption(PosAppStrings.StoredValueGcSaleEmailHint));
        _body.Children.Add(StandaloneSaleViews.MethodChips(_method, !ui.Busy, m => { _method = m; Rerender(); }));
        var hint = Ux.Caption(PosAppStrings.StoredValueGcSaleLiabilityHint);
        hint.Margin = new Thickness(0, 8, 0, 0);
        _body.Children.Add(hint);
        if ((_localError ?? ui.Error) is { } error)
            _body.Children.Add(StandaloneSaleViews.Error(Ux.Id("pos-gc-sale-error"), error));
        if (ui.Busy)
            _body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 8, 0, 0) });
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.DismissGiftCardSale, enabled: !ui.Busy),
            Ux.Button(PosAppStrings.StoredValueGcSaleConfirm, Ux.Id("pos-gc-sale-confirm"), Confirm,
                ButtonKind.Primary, !ui.Busy));
    }

    private static void Detach(FrameworkElement el)
    {
        switch (el.Parent)
        {
            case Panel panel: panel.Children.Remove(el); break;
            case Decorator decorator: decorator.Child = null; break;
            case ContentControl content: content.Content = null; break;
        }
    }
}

/// <summary>
/// 스테이션 세트 선택 시트 — 모델 상태가 열리면 열고, 바뀔 때마다 다시 그린다.
/// </summary>
public sealed class StationSetView : UserControl, IPosSheet
{
    private readonly PosStationSetModel _model;
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Private: only Attach creates instances, and the constructor draws the model's current state
    /// at once.
    /// </summary>
    private StationSetView(PosStationSetModel model)
    {
        _model = model;
        Content = PosSheet.Frame(
            PosAppStrings.WinStationSetTitle, _body, model.Dismiss,
            "pos-kds-station-set-sheet", _footer);
        Refresh(model.State.Value);
    }

    public static void Attach(PosShell shell, PosStationSetModel model)
    {
        // Captured by the handler below; it holds the sheet now shown, or null if none is open.
        StationSetView? open = null;
        // Every state change is handled on the shell's dispatcher, in the order it arrived.
        model.State.Changed += st => shell.Dispatcher.BeginInvoke(() =>
        {
            if (!st.Open)
            {
                // The reference is cleared before Close, so a later closed state finds nothing to
                // close again.
                if (open is not null) { var prev = open; open = null; shell.Close(prev); }
                return;
            }
            // The first open state creates and shows a centred sheet 460 wide; later open states
            // only refresh it.
            if (open is null)
            {
                open = new StationSetView(model);
                shell.Open(open, "kds-station-set", SheetPlacement.Center, 460);
            }
            open.Refresh(st);
        });
    }

    /// <summary>
    /// Closing is refused while a pick is running.
    /// </summary>
    public bool CanDismiss => !_model.State.Value.Busy;
    public void OnClosed() => _model.Dismiss();

    /// <summary>
    /// The current option gets a check mark and the primary style; clicking calls PickAsync with
    /// the set id, or null for the All option; every option is disabled while busy.
    /// </summary>
    private Button Option(string label, bool current, string testId, string? setId, bool busy)
    {
        var button = Ux.Wide(Ux.Button((current ? "✓ " : "") + label, Ux.Id(testId), () => _model.PickAsync(setId),
            current ? ButtonKind.Primary : ButtonKind.Normal, !busy), 8);
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        return button;
    }

    private void Refresh(StationSetUiState st)
    {
        _body.Children.Clear();
        // The ellipsis placeholder shows only while loading with no sets yet; once sets are known
        // they stay listed during a reload.
        if (st.Loading && st.OwnSets.Count == 0) _body.Children.Add(Ux.Caption("…"));
        foreach (var set in st.OwnSets)
            _body.Children.Add(Option(set.Name, set.Id == st.ActiveId, "pos-kds-station-set-option-" + set.Id, set.Id, st.Busy));
        // The All option appears only when there are own sets, and it is marked current when no
        // set is active.
        if (st.OwnSets.Count > 0)
            _body.Children.Add(Option(PosAppStrings.WinStationSetAll, st.ActiveId is null, "pos-kds-station-set-option-none", null, st.Busy));
        if (st.Closed.Count > 0)
        {
            // The closed names are joined with commas into a single formatted message.
            var closed = PosAppStrings.WinStationSetClosed(string.Join(", ", st.Closed));
            _body.Children.Add(Ux.Group("pos-kds-station-closed", Ux.Text(closed), closed));
        }
        if (st.Error is { } error)
            _body.Children.Add(Ux.Group("pos-kds-station-set-error", Ux.Caption(error), error));
        var hint = Ux.Caption(PosAppStrings.WinStationSetHint);
        hint.Margin = new Thickness(0, 12, 0, 0);
        _body.Children.Add(hint);
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, null, _model.Dismiss, enabled: !st.Busy));
    }
}
