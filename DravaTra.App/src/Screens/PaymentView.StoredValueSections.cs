/*
 * Builds the stored-value parts of the payment sheet: a prepaid-card section, a corporate-account
 * section and a customer-debt section, each rebuilt from a UI state snapshot on every render. The
 * input boxes are fields reused across rebuilds, so typed text survives. Each box is passed to
 * Detach before it goes into the new panel, since a WPF element can have only one parent. Every
 * section registers live enabled-state checks through _live and sets _primaryOf to the action the
 * primary key should fire in its current state. The file also holds a one-shot ticket tip with an
 * expiry window, text-change handlers that rerender, and load-time event subscriptions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>
    /// Clears every stored-value input. Resetting both preview keys to default makes the next
    /// preview seed its amount box again, and a null _debtGuest sends the debt section back to the
    /// customer picker.
    /// </summary>
    private void ResetStoredValueInputs()
    {
        _gcCode.Text = "";
        _gcAmount.Text = "";
        _gcPreviewKey = default;
        _corpCode.Text = "";
        _corpAmount.Text = "";
        _corpPreviewKey = default;
        _debtSearch.Text = "";
        _debtPhone.Text = "";
        _debtName.Text = "";
        _debtGuest = null;
        _phoneError = false;
    }

    /// Prepaid section. Code + lookup first; after a preview, a
    /// suggested-amount amount box and a confirm.
    private FrameworkElement GiftCardSection(GiftCardUiState st, string cur, Func<double> tip)
    {
        StackPanel s = new() { Margin = new Thickness(0, 12, 0, 0) };
        Detach(_gcCode);
        Detach(_gcAmount);
        Button lookup = Ux.Button(PosAppStrings.StoredValueGcLookupBtn, "payment-giftcard-lookup", LookupGiftCard,
            DravaTra.App.Ui.ButtonKind.Normal, _gcCode.Text.Trim().Length > 0 && !_host.State.Value.GiftCard.Busy);
        // Re-evaluated through _live on each refresh and read from the host's current state, so
        // typing a code enables the button without a rebuild; the construction-time value above
        // uses the same test.
        _live.Live(() => lookup.IsEnabled = _gcCode.Text.Trim().Length > 0 && !_host.State.Value.GiftCard.Busy);
        lookup.Margin = new Thickness(8, 0, 0, 0);
        lookup.VerticalAlignment = VerticalAlignment.Center;
        DockPanel row = new() { LastChildFill = true };
        DockPanel.SetDock(lookup, Dock.Right);
        row.Children.Add(lookup);
        row.Children.Add(Ux.Labeled(PosAppStrings.StoredValueGcCodePlaceholder, _gcCode));
        s.Children.Add(row);
        if (st.Preview is { } p)
        {
            // The amount box is overwritten only when the (card id, suggested amount) pair
            // changes. A rerender with the same preview keeps whatever the user typed; a new card
            // or suggestion reseeds it from the suggested amount, or empties it when there is
            // none.
            if (_gcPreviewKey != (p.CardId, st.Suggested)) { _gcPreviewKey = (p.CardId, st.Suggested); _gcAmount.Text = st.Suggested is { } v ? CashTender.PlainAmount(v) : ""; }
            StackPanel card = new() { Margin = new Thickness(0, 8, 0, 0) };
            // Only the last four digits are shown, prefixed with two bullets; the row value is
            // empty when they are missing.
            card.Children.Add(Row2(PosAppStrings.StoredValueGcCardLabel, p.Last4 is { } l4 ? "••" + l4 : ""));
            // The balance arrives in minor units, so 1250 shows as 12.50 in a two-decimal currency.
            card.Children.Add(Row2(PosAppStrings.StoredValueGcBalanceLabel, Ux.Price(BillMoney.FromMinor(p.BalanceMinor, cur), cur)));
            // The expiry string is cut to its first ten characters, and shorter strings show
            // unchanged; a blank expiry adds no row.
            if (!string.IsNullOrWhiteSpace(p.ExpiresAt)) card.Children.Add(Row2(PosAppStrings.StoredValueGcExpiresLabel, p.ExpiresAt.Length > 10 ? p.ExpiresAt[..10] : p.ExpiresAt));
            s.Children.Add(card);
            FrameworkElement amountBox = Ux.Labeled(PosAppStrings.StoredValueGcAmountLabel + " (" + cur + ")", _gcAmount);
            amountBox.Margin = new Thickness(0, 8, 0, 0);
            s.Children.Add(amountBox);
            // Enabled only when the section is not busy, the amount box is non-empty, and the tip
            // plus PaymentValidate of the amount is above zero. With a tip of 0, an amount that
            // validates to 0 leaves it disabled.
            Button apply = Ux.Wide(Ux.Button(PosAppStrings.StoredValueGcConfirm, "payment-giftcard-apply", () => ApplyGiftCard(),
                DravaTra.App.Ui.ButtonKind.Critical, !st.Busy && _gcAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_gcAmount.Text) > 0));
            apply.Margin = new Thickness(0, 8, 0, 0);
            s.Children.Add(apply);
            _live.Live(() => apply.IsEnabled = !st.Busy && _gcAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_gcAmount.Text) > 0);
            // The primary key applies the card under exactly the same test as the button, and
            // otherwise yields null so nothing fires.
            _primaryOf = () => !st.Busy && _gcAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_gcAmount.Text) > 0 ? ApplyGiftCard : null;
        }
        else
        {
            // Without a preview the key is cleared, so a later preview, even of the same card,
            // reseeds the amount box.
            _gcPreviewKey = default;
            // Before a preview, the primary key runs the lookup when a code is typed. This uses
            // the captured st.Busy, whereas the lookup button reads the host's live state.
            _primaryOf = () => !st.Busy && _gcCode.Text.Trim().Length > 0 ? LookupGiftCard : null;
        }
        if (st.Busy) s.Children.Add(MoneyUx.Busy());
        if (st.Error is { } e) s.Children.Add(ErrorLine(e, "payment-giftcard-error"));
        return s;
    }

    /// <summary>
    /// Mirrors the prepaid section step for step with the corporate fields, preview key and test
    /// ids.
    /// </summary>
    private FrameworkElement CorporateSection(CorporateUiState st, string cur, Func<double> tip)
    {
        StackPanel s = new() { Margin = new Thickness(0, 12, 0, 0) };
        Detach(_corpCode);
        Detach(_corpAmount);
        Button lookup = Ux.Button(PosAppStrings.StoredValueCorpLookupBtn, "payment-corporate-lookup", LookupCorporate,
            DravaTra.App.Ui.ButtonKind.Normal, _corpCode.Text.Trim().Length > 0 && !_host.State.Value.Corporate.Busy);
        _live.Live(() => lookup.IsEnabled = _corpCode.Text.Trim().Length > 0 && !_host.State.Value.Corporate.Busy);
        lookup.Margin = new Thickness(8, 0, 0, 0);
        lookup.VerticalAlignment = VerticalAlignment.Center;
        DockPanel row = new() { LastChildFill = true };
        DockPanel.SetDock(lookup, Dock.Right);
        row.Children.Add(lookup);
        row.Children.Add(Ux.Labeled(PosAppStrings.StoredValueCorpCodePlaceholder, _corpCode));
        s.Children.Add(row);
        if (st.Preview is { } p)
        {
            if (_corpPreviewKey != (p.AccountId, st.Suggested)) { _corpPreviewKey = (p.AccountId, st.Suggested); _corpAmount.Text = st.Suggested is { } v ? CashTender.PlainAmount(v) : ""; }
            StackPanel card = new() { Margin = new Thickness(0, 8, 0, 0) };
            card.Children.Add(Row2(PosAppStrings.StoredValueCorpEmployeeLabel, p.EmployeeName));
            if (!string.IsNullOrWhiteSpace(p.ClientName)) card.Children.Add(Row2(PosAppStrings.StoredValueCorpCompanyLabel, p.ClientName));
            // Postpaid accounts get no balance row; the spendable-today row is always shown.
            if (!p.Postpaid) card.Children.Add(Row2(PosAppStrings.StoredValueCorpBalanceLabel, Ux.Price(BillMoney.FromMinor(p.BalanceMinor, cur), cur)));
            string spend = Ux.Price(BillMoney.FromMinor(p.SpendableMinor, cur), cur);
            // The spendable row is grouped under its test id together with a plain "label: amount"
            // text.
            card.Children.Add(Ux.Group("payment-corporate-spendable", Row2(PosAppStrings.StoredValueCorpSpendableToday, spend, true), PosAppStrings.StoredValueCorpSpendableToday + ": " + spend));
            s.Children.Add(card);
            FrameworkElement amountBox = Ux.Labeled(PosAppStrings.StoredValueCorpAmountLabel + " (" + cur + ")", _corpAmount);
            amountBox.Margin = new Thickness(0, 8, 0, 0);
            s.Children.Add(amountBox);
            Button apply = Ux.Wide(Ux.Button(PosAppStrings.StoredValueCorpConfirm, "payment-corporate-apply", () => ApplyCorporate(),
                DravaTra.App.Ui.ButtonKind.Critical, !st.Busy && _corpAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_corpAmount.Text) > 0));
            apply.Margin = new Thickness(0, 8, 0, 0);
            s.Children.Add(apply);
            _live.Live(() => apply.IsEnabled = !st.Busy && _corpAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_corpAmount.Text) > 0);
            _primaryOf = () => !st.Busy && _corpAmount.Text.Trim().Length > 0 && tip() + PaymentValidate(_corpAmount.Text) > 0 ? ApplyCorporate : null;
        }
        else
        {
            _corpPreviewKey = default;
            _primaryOf = () => !st.Busy && _corpCode.Text.Trim().Length > 0 ? LookupCorporate : null;
        }
        if (st.Busy) s.Children.Add(MoneyUx.Busy());
        if (st.Error is { } e) s.Children.Add(ErrorLine(e, "payment-corporate-error"));
        return s;
    }

    /// Debt section. Customer picker first (search, or phone + name for a
    /// new guest); after pick, the guest's balance and limit and the confirm.
    /// Override prompts stay inside the sheet.
    private FrameworkElement DebtSection(DebtUiState st, string cur, Func<double> amount, bool enabled, Func<double> tip)
    {
        StackPanel s = new() { Margin = new Thickness(0, 12, 0, 0) };
        s.Children.Add(Ux.Section(PosAppStrings.StoredValueDebtTitle));
        // Balances are computed once from the records and shared by the match key and the match
        // list.
        var balances = Debts.Balances(st.Records);
        DebtGuest? guest = _debtGuest;
        if (guest is null)
        {
            Detach(_debtSearch); Detach(_debtPhone); Detach(_debtName);
            s.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtSearchPlaceholder, _debtSearch));
            // While loading, a busy indicator takes the place of the match list.
            if (st.Loading) s.Children.Add(MoneyUx.Busy());
            else s.Children.Add(Slot(() => R.Get($"pos.payment.debt.match:{DebtMatchesKey(st, balances)}"),
                () => DebtMatchesView(st, balances, cur)));
            FrameworkElement newG = Ux.Section(PosAppStrings.StoredValueDebtNewGuest);
            newG.Margin = new Thickness(0, 12, 0, 0);
            s.Children.Add(newG);
            s.Children.Add(Ux.Labeled(PosAppStrings.StoredValueDebtPhonePlaceholder, _debtPhone));
            FrameworkElement nameBox = Ux.Labeled(PosAppStrings.StoredValueDebtNamePlaceholder, _debtName);
            nameBox.Margin = new Thickness(0, 4, 0, 0);
            s.Children.Add(nameBox);
            s.Children.Add(Slot(() => R.Get("pos.payment.debt.rolo"), () => DebtRoloStatus(st)));
            Button create = Ux.Wide(Ux.Button(PosAppStrings.StoredValueDebtCreateGuest, "payment-debt-create", () => DebtCreateGuest(st),
                DravaTra.App.Ui.ButtonKind.Normal, true));
            create.Margin = new Thickness(0, 8, 0, 0);
            s.Children.Add(create);
            // The create button is always enabled, but the primary key creates a guest only when
            // not loading.
            _primaryOf = () => st.Loading ? null : () => DebtCreateGuest(st);
            // Returns early: without a picked guest there is no balance, limit or confirm.
            return s;
        }
        Button change = Ux.Button(PosAppStrings.StoredValueDebtChangeGuest, "payment-debt-change", () => ChangeDebtCustomer(), DravaTra.App.Ui.ButtonKind.Normal, true);
        DockPanel custRow = Ux.Split(
            Ux.Column(0, Ux.Text(guest.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body", bold: true), Ux.Caption("+" + guest.Phone)),
            change);
        custRow.Margin = new Thickness(0, 6, 0, 0);
        s.Children.Add(custRow);
        var balance = Debts.BalanceOf(st.Records, guest.Phone);
        s.Children.Add(Row2(PosAppStrings.StoredValueDebtBalanceLabel, Ux.Price(balance, cur)));
        // The limit is in minor units and divided by 100, so 50000 shows as 500.
        if (st.LimitMinor is { } limit) s.Children.Add(Row2(PosAppStrings.StoredValueDebtLimitLabel, Ux.Price(limit / 100.0, cur)));
        s.Children.Add(Slot(() => R.Get("pos.payment.debt.last"), () => DebtLastTransactionView(st.Last, cur)));
        s.Children.Add(Slot(() => R.Get("pos.payment.debt.ops-status"), () => DebtOpsStatus(st, cur)));
        TextBlock hint = Ux.Caption(PosAppStrings.StoredValueDebtHint);
        hint.Margin = new Thickness(0, 6, 0, 0);
        s.Children.Add(hint);
        if (st.Error is { } e)
        {
            s.Children.Add(ErrorLine(e, "payment-debt-error"));
        }
        // Busy only adds an hourglass to the label; the button's enabled state ignores Busy, while
        // the primary key below respects it.
        string confirmLabel = st.Busy ? "⏳ " + PosAppStrings.StoredValueDebtConfirm : PosAppStrings.StoredValueDebtConfirm;
        Button confirm = Ux.Wide(Ux.Button(confirmLabel, "payment-debt-confirm", () => SubmitDebt(),
            DravaTra.App.Ui.ButtonKind.Critical, enabled && st.Confirm is null));
        confirm.Margin = new Thickness(0, 12, 0, 0);
        s.Children.Add(confirm);
        _live.Live(() => confirm.IsEnabled = enabled && st.Confirm is null);
        _primaryOf = () => st.Busy || st.Confirm is not null ? null : () => SubmitDebt();
        // A pending confirmation text opens a prompt inside the sheet: Cancel clears it, and the
        // override button resubmits with force set.
        if (st.Confirm is { } desc)
        {
            Button overrideBtn = Ux.Button(PosAppStrings.StoredValueDebtConfirm, "payment-debt-override", () => SubmitDebt(force: true), DravaTra.App.Ui.ButtonKind.Danger);
            Button keep = Ux.Button(PosAppStrings.PosCancel, null, () => ClearDebtConfirm(st), DravaTra.App.Ui.ButtonKind.Quiet);
            Border ask = MoneyUx.AskBox(Ux.Column(8,
                Ux.Text(PosAppStrings.StoredValueDebtTitle, "Garvora.Text.Body", bold: true),
                Ux.Text(desc, "Garvora.Text.Body"),
                PosSheet.Actions(keep, overrideBtn)));
            ask.Margin = new Thickness(0, 12, 0, 0);
            s.Children.Add(ask);
            // While the prompt is open, the primary key dismisses it; forcing takes the explicit
            // override button.
            _primaryOf = () => () => ClearDebtConfirm(st);
            // Focus is queued on the dispatcher instead of set directly, so it runs after this
            // method has returned the panel.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () => keep.Focus());
        }
        return s;
    }

    /// <summary>
    /// The visible line gets a warning icon; the group carries the test id and the text without the
    /// icon.
    /// </summary>
    private static FrameworkElement ErrorLine(string text, string testId)
    {
        // Icon + tone line, grouped under the test id with the plain text.
        TextBlock line = MoneyUx.ToneLine("⚠ " + text, DravaTra.App.Ui.BannerTone.Error, "Pos.Text.Caption");
        line.Margin = new Thickness(0, 6, 0, 0);
        return Ux.Group(testId, line, text);
    }

    /// <summary>
    /// The pending tip is static, so it is shared by every PaymentView. It is stored with the
    /// current tick count only when it has content, and cleared otherwise.
    /// </summary>
    internal static void ArmTicketTip(PosTicketTip tip) =>
        _ticketTip = tip.Any ? (tip, Environment.TickCount64) : null;

    private void ApplyTicketTip()
    {
        // One-shot: the tip is cleared before the age check, so a stale tip is dropped rather than
        // kept. Armed at tick 1000, it applies only up to 1000 plus TicketTipWindowMs.
        if (_ticketTip is not (var t, var at)) return;
        _ticketTip = null;
        if (Environment.TickCount64 - at > TicketTipWindowMs) return;
        // A custom tip clears the percentage choice and puts its text in the custom box.
        if (t.Custom) { _tipPercent = null; _customTip.Text = t.CustomText; return; }
        // The percentage is rounded to the nearest integer with Math.Round's default to-even rule,
        // so 12.5 becomes 12 and 13.5 becomes 14.
        if (t.Percent is { } p) _tipPercent = (int)Math.Round(p);
    }

    private void OnFieldTextChanged(object sender, TextChangedEventArgs e)
    {
        // Each of the three text handlers only refreshes the live parts; none rebuilds the
        // sections.
        RenderLive();
    }

    private void OnAmountTextChanged(object sender, TextChangedEventArgs e)
    {
        RenderLive();
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        RenderLive();
    }

    private void OnViewLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a repeated Loaded event from attaching the handlers twice.
        _checkout.Session.Monitor.DetailChanged -= OnDetail;
        _checkout.Session.Monitor.DetailChanged += OnDetail;
        _checkout.Models.Shift.State.Changed -= OnShift;
        _checkout.Models.Shift.State.Changed += OnShift;
    }

    private sealed record DebtorMatchRow(string Phone, string Name, double Balance)
    {
        public override string ToString() =>
            $"{Phone}\u0001{Name}\u0001{Balance.ToString(CultureInfo.InvariantCulture)}";
    }
}
