/*
 * Builds the tender-specific parts of the payment screen: the mixed cash/card split, foreign cash,
 * gift card, corporate account, customer debt, tip chips and the plain cash confirm. Amounts come
 * in as Func<double> delegates, so each builder re-reads the current due, tip or debt figure
 * whenever it is called. For each section, the Sync method that sets a button's label and enabled
 * state uses the same predicate as the matching Enter or lookup action, which returns null when
 * disabled, so the button and the Enter key agree. Edits to fields such as _opts, _debtGuest and
 * _tipPercent are followed by Render, and network work is handed to the async methods on _host.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    private void FillMixedRemaining(Func<double> due)
    {
        // Sets the touched flag before writing the card text; MixedFormula later passes this flag
        // to PosMixed.CardRemainder. The card text is whatever PosMixed.FillRemaining derives from
        // the due amount, the current tender and the card value already entered.
        var tender = MixTender(due());
        _mixCardTouched = true;
        MixCard.Text = PosMixed.FillRemaining(due(), tender, tender.Card);
    }

    private string? MixedFormula(Func<double> due, string cur)
    {
        var tender = MixTender(due());
        // No formula is shown while CardRemainder yields null for the current due, cash and
        // touched flag. Returning null lets MixedFormulaCaption omit the caption entirely.
        if (PosMixed.CardRemainder(due(), tender.Cash, _mixCardTouched) is null)
        {
            return null;
        }

        return PosMixed.Formula(due(), tender.Cash, v => Ux.Price(v, cur));
    }

    private UIElement? MixedFormulaCaption(Func<double> due, string cur)
    {
        var formula = MixedFormula(due, cur);
        if (formula is null)
        {
            return null;
        }

        return Ux.Caption(formula);
    }

    private (string Text, BannerTone? Tone) MixedStatus(Func<double> due, PosMixedTexts st, string cur)
    {
        // Maps the split status to a banner: Balanced gives success, Over gives an error with the
        // excess, and Remaining gives a warning with the amount still open. Any other status gives
        // empty text and no tone.
        var s = PosMixed.Status(due(), MixTender(due()));
        if (s is PosMixedStatus.Balanced)
        {
            return ($"✓ {st.SplitBalanced}", BannerTone.Success);
        }

        if (s is PosMixedStatus.Over over)
        {
            return ($"⚠ {st.SplitOver}: {Ux.Price(over.Amount, cur)}", BannerTone.Error);
        }

        if (s is PosMixedStatus.Remaining left)
        {
            return ($"{st.SplitRemaining}: {Ux.Price(left.Amount, cur)}", BannerTone.Warning);
        }

        return ("", null);
    }

    private UIElement MixedStatusView(Func<double> due, PosMixedTexts st, string cur)
    {
        var (text, tone) = MixedStatus(due, st, cur);
        var line = MoneyUx.Numeric(Ux.Text(text, "Pos.Text.Title"));
        UIElement status = line;
        // Only a toned status is coloured and boxed; with a null tone the bare numeric line is
        // used.
        if (tone is { } t)
        {
            MoneyUx.Toned(line, t);
            status = MoneyUx.ToneBox(line, t);
        }

        // The margin is set only when the result is a FrameworkElement, because the plain
        // UIElement type has no Margin property.
        if (status is FrameworkElement statusPart)
        {
            statusPart.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
        }

        return Ux.Group("payment-mixed-status", status, text);
    }

    private bool MixedCanConfirm(Func<double> due, bool canPay) =>
        canPay && !_submitted && PosMixed.CanConfirm(due(), MixTender(due()));

    private string MixedConfirmLabel(Func<double> due, PosMixedTexts st, string cur) =>
        st.SplitConfirm + " · " + Ux.Price(due(), cur);

    private string? MixedSplitLine(Func<double> due, PosMixedTexts st, string cur)
    {
        var tender = MixTender(due());
        // The split line needs both parts positive. tender.Card is nullable, and a null card makes
        // the lifted comparison false, so Card.Value below is only read when a card amount exists.
        if (!(tender.Cash > 0d) || !(tender.Card > 0d))
        {
            return null;
        }

        return $"{st.SplitCash}: {Ux.Price(tender.Cash, cur)} · {st.SplitCard}: {Ux.Price(tender.Card.Value, cur)}";
    }

    private UIElement? MixedSplitCaption(Func<double> due, PosMixedTexts st, string cur)
    {
        var text = MixedSplitLine(due, st, cur);
        if (text is null)
        {
            return null;
        }

        var caption = MoneyUx.Numeric(Ux.Caption(text));
        caption.Margin = new Thickness(0.0, 0.0, 0.0, 6.0);
        return caption;
    }

    private void SyncMixedConfirm(Button confirm, Func<double> due, PosMixedTexts st, string cur, bool canPay) =>
        SetButton(confirm, MixedConfirmLabel(due, st, cur), MixedCanConfirm(due, canPay));

    private Action? MixedEnterAction(Func<double> due, bool canPay)
    {
        if (!MixedCanConfirm(due, canPay))
        {
            return null;
        }

        return SubmitMixed;
    }

    private void ClearFxCurrency()
    {
        // Clearing FxCode drops the foreign cash section; after rendering, focus returns to the
        // local cash field.
        _opts = _opts with { FxCode = null };
        Render();
        FocusCash();
    }

    private void PickFxCurrency(ForeignCashCurrency currency)
    {
        _opts = _opts with { FxCode = currency.Code };
        // Clears the received amount so a figure typed under the previous currency is not read at
        // the new rate.
        FxReceived.Text = "";
        Render();
    }

    private UIElement FxDueLine(PayingState p, ForeignCashCurrency fx, PayOptionsTexts t) =>
        Ux.Group("pos-foreign-cash-due", MoneyUx.Numeric(Ux.Text(
            PayOptionsTexts.Fill(t.FxDue, ("code", fx.Code)) + ": " +
            ForeignCash.Format(ForeignCash.Due(BaseDue(p), fx.Rate), fx.Code), "Pos.Text.Title")), null);

    private UIElement FxQuickKeys(PayingState p, ForeignCashCurrency fx, PayOptionsTexts t)
    {
        var dueFx = ForeignCash.Due(BaseDue(p), fx.Rate);
        var quick = new WrapPanel { Margin = new Thickness(0.0, 4.0, 0.0, 0.0) };
        quick.Children.Add(MoneyUx.QuickKey(t.FxExact, false, "pos-foreign-cash-exact",
            () => FxReceived.Text = dueFx.ToString("0.00", CultureInfo.InvariantCulture)));
        foreach (var v in ForeignCash.QuickAmounts(dueFx))
        {
            // The "0.##" format drops trailing zeros, so 20.00 shows as 20 and 12.50 as 12.5. Each
            // loop iteration has its own v, so every key writes its own amount.
            quick.Children.Add(MoneyUx.QuickKey($"{v:0.##} {fx.Code}", false, "pos-foreign-cash-quick",
                () => FxReceived.Text = v.ToString(CultureInfo.InvariantCulture)));
        }

        return quick;
    }

    private UIElement? FxQuoteView(PayingState p, ForeignCashCurrency fx, PayOptionsTexts t,
        PayOptionsContext c, string cur)
    {
        var quote = CheckoutPayOptions.FxQuote(c, _opts, BaseDue(p), FxReceived.Text);
        // No quote view until a positive received amount parses; the negated comparison also
        // rejects NaN.
        if (quote is null || !(quote.Received > 0d))
        {
            return null;
        }

        var block = new StackPanel { Margin = new Thickness(0.0, 6.0, 0.0, 0.0) };
        block.Children.Add(MoneyUx.Numeric(Ux.Caption(t.FxEquivalent + ": " + Ux.Price(quote.ReceivedLocal, cur))));
        // A positive shortfall shows an error stated in the foreign currency. Otherwise the change
        // due is shown in local currency.
        block.Children.Add(quote.ShortForeign > 0d
            ? Ux.Group("pos-foreign-cash-short", MoneyUx.Numeric(MoneyUx.ToneLine(
                "⚠ " + PayOptionsTexts.Fill(t.FxShort, ("amount", ForeignCash.Format(quote.ShortForeign, fx.Code))),
                BannerTone.Error, "Pos.Text.Title")), null)
            : Ux.Group("pos-foreign-cash-change", MoneyUx.Numeric(MoneyUx.ToneLine(
                PayOptionsTexts.Fill(t.FxChange, ("local", cur)) + ": " + Ux.Price(quote.Change, cur),
                BannerTone.Success, "Pos.Text.Total")), null));
        return block;
    }

    private bool GiftCardCanLookup(GiftCardUiState st) =>
        !string.IsNullOrWhiteSpace(_gcCode.Text) && !st.Busy;

    private void GiftCardLookup(Func<double> tip)
    {
        // Busy is read again from the live host state rather than from the snapshot, because the
        // action can run after the state has changed. The code is trimmed and tip() is evaluated
        // at call time.
        if (!string.IsNullOrWhiteSpace(_gcCode.Text) && !_host.State.Value.GiftCard.Busy)
        {
            _host.GiftCardLookupAsync(_gcCode.Text.Trim(), tip());
        }
    }

    private void SyncGiftCardLookup(Button lookup, GiftCardUiState st) =>
        SetButton(lookup, PosAppStrings.StoredValueGcLookupBtn, GiftCardCanLookup(st));

    private bool GiftCardCanApply(GiftCardUiState st) =>
        !st.Busy && (CashTender.Parse(_gcAmount.Text) ?? 0d) > 0d;

    private void GiftCardApply(Func<double> tip)
    {
        if (_host.State.Value.GiftCard.Busy)
        {
            return;
        }

        var amt = CashTender.Parse(_gcAmount.Text) ?? 0d;
        if (amt > 0d)
        {
            _host.GiftCardApplyAsync(amt, tip());
        }
    }

    private void GiftCardSubmit(GiftCardUiState st, Func<double> tip)
    {
        // Enter inside the code box always means lookup and returns, even when a lookup is not
        // currently allowed; anywhere else, Enter applies if the amount is valid.
        if (_gcCode.IsKeyboardFocusWithin)
        {
            GiftCardLookup(tip);

            return;
        }

        if (GiftCardCanApply(st))
        {
            GiftCardApply(tip);
        }
    }

    private Action? GiftCardLookupAction(GiftCardUiState st, Func<double> tip)
    {
        if (!GiftCardCanLookup(st))
        {
            return null;
        }

        return () => GiftCardLookup(tip);
    }

    private void SyncGiftCardApply(Button apply, GiftCardUiState st) =>
        SetButton(apply, PosAppStrings.StoredValueGcConfirm, GiftCardCanApply(st));

    /// <summary>
    /// The corporate account methods mirror the gift card ones, using _corpCode, _corpAmount and
    /// host Corporate state.
    /// </summary>
    private bool CorporateCanLookup(CorporateUiState st) =>
        !string.IsNullOrWhiteSpace(_corpCode.Text) && !st.Busy;

    private void CorporateLookup(Func<double> tip)
    {
        if (!string.IsNullOrWhiteSpace(_corpCode.Text) && !_host.State.Value.Corporate.Busy)
        {
            _host.CorporateLookupAsync(_corpCode.Text.Trim(), tip());
        }
    }

    private void SyncCorporateLookup(Button lookup, CorporateUiState st) =>
        SetButton(lookup, PosAppStrings.StoredValueCorpLookupBtn, CorporateCanLookup(st));

    private bool CorporateCanApply(CorporateUiState st) =>
        !st.Busy && (CashTender.Parse(_corpAmount.Text) ?? 0d) > 0d;

    private void CorporateApply(Func<double> tip)
    {
        if (_host.State.Value.Corporate.Busy)
        {
            return;
        }

        var amt = CashTender.Parse(_corpAmount.Text) ?? 0d;
        if (amt > 0d)
        {
            _host.CorporateApplyAsync(amt, tip());
        }
    }

    private void CorporateSubmit(CorporateUiState st, Func<double> tip)
    {
        // As with gift cards, focus in the code box sends Enter to lookup and never to apply.
        if (_corpCode.IsKeyboardFocusWithin)
        {
            CorporateLookup(tip);

            return;
        }

        if (CorporateCanApply(st))
        {
            CorporateApply(tip);
        }
    }

    private Action? CorporateLookupAction(CorporateUiState st, Func<double> tip)
    {
        if (!CorporateCanLookup(st))
        {
            return null;
        }

        return () => CorporateLookup(tip);
    }

    private void SyncCorporateApply(Button apply, CorporateUiState st) =>
        SetButton(apply, PosAppStrings.StoredValueCorpConfirm, CorporateCanApply(st));

    private IReadOnlyList<DebtorMatchRow> DebtMatches(DebtUiState st, IReadOnlyList<DebtBalance> balances) =>
        [.. Debts.DirectoryMatches(st.Directory, balances, _debtSearch.Text, 8)
            .Select(m => new DebtorMatchRow(m.Phone, m.Name, m.Balance))];

    private object DebtMatchesKey(DebtUiState st, IReadOnlyList<DebtBalance> balances) =>
        string.Join("\n", DebtMatches(st, balances));

    private UIElement DebtMatchesView(DebtUiState st, IReadOnlyList<DebtBalance> balances, string cur)
    {
        var rows = new StackPanel();
        var matches = DebtMatches(st, balances);
        // An empty match list shows a "no matches" caption; the loop below then adds nothing.
        if (matches.Count == 0)
        {
            var noMatches = Ux.Caption(PosAppStrings.StoredValueDebtNoMatches);
            noMatches.Margin = new Thickness(0.0, 6.0, 0.0, 0.0);
            rows.Children.Add(noMatches);
        }

        foreach (var m in matches)
        {
            var body = Ux.Column(0.0,
                Ux.Text(m.Name ?? PosAppStrings.StoredValueDebtNoName, "Garvora.Text.Body"),
                Ux.Caption("+" + m.Phone));
            // The balance column appears only for guests who owe a positive amount.
            UIElement row = m.Balance > 0d
                ? Ux.Split(body, Ux.Text(Ux.Price(m.Balance, cur), "Garvora.Text.Body"))
                : body;
            // Each row captures its own guest, and clicking it selects that guest and renders.
            var guest = new DebtGuest(m.Phone, m.Name);
            var pick = Ux.CardButton(row, "payment-debt-guest-" + m.Phone, m.Name + " +" + m.Phone, () =>
            {
                _debtGuest = guest;
                Render();
            });
            MoneyUx.Target(pick);
            pick.Margin = new Thickness(0.0, 4.0, 0.0, 0.0);
            rows.Children.Add(pick);
        }

        return rows;
    }

    private UIElement? DebtPhoneError()
    {
        // _phoneError is set only by ApplyDebtGuest when the phone is invalid.
        if (!_phoneError)
        {
            return null;
        }

        return ErrorLine(PosAppStrings.StoredValueDebtPhoneInvalid, "payment-debt-phone-invalid");
    }

    private void ApplyDebtGuest()
    {
        // An invalid phone sets the error flag and keeps any previously selected guest.
        if (!Debts.PhoneValid(_debtPhone.Text))
        {
            _phoneError = true;
            Render();

            return;
        }

        var name = _debtName.Text.Trim();
        // The guest gets a normalized phone, and a blank or whitespace-only name is stored as
        // null.
        _debtGuest = new DebtGuest(Debts.NormalizePhone(_debtPhone.Text), name.Length > 0 ? name : null);
        Render();
    }

    private void SubmitDebtGuest()
    {
        // Enter applies the typed guest only when focus is in the phone or name box.
        if (_debtPhone.IsKeyboardFocusWithin || _debtName.IsKeyboardFocusWithin)
        {
            ApplyDebtGuest();
        }
    }

    private void ClearDebtGuest()
    {
        _debtGuest = null;
        Render();
    }

    private UIElement DebtAmountRow(Func<double> amount, string cur) =>
        Row2(PosAppStrings.StoredValueDebtAmountLabel, Ux.Price(amount(), cur), true);

    private object? DebtLimitKey(DebtUiState st, Func<double> amount, double balance)
    {
        // The key is the debt amount while the limit is exceeded and null otherwise, so it tracks
        // the amount only while the warning is shown.
        if (!Debts.LimitExceeded(balance, amount(), st.LimitMinor))
        {
            return null;
        }

        return amount();
    }

    private UIElement? DebtLimitView(DebtUiState st, string cur, Func<double> amount, double balance)
    {
        if (!Debts.LimitExceeded(balance, amount(), st.LimitMinor))
        {
            return null;
        }

        var gate = Debts.Gate(true, st.CanApprove);
        var had = Ux.Price(balance, cur);
        var owed = Ux.Price(amount(), cur);
        // LimitMinor is in minor units and a null limit formats as 0; for example, 50000 becomes
        // 500.00.
        var cap = Ux.Price(st.LimitMinor.GetValueOrDefault() / 100d, cur);
        // If the gate reports Approvable, a different message is chosen than for a limit the
        // cashier cannot override.
        var warning = gate == DebtLimitGate.Approvable
            ? PosAppStrings.StoredValueDebtLimitExceededSelf(had, owed, cap)
            : PosAppStrings.StoredValueDebtLimitExceeded(had, owed, cap);
        var limit = MoneyUx.ToneBox(
            MoneyUx.ToneLine("⚠ " + warning, BannerTone.Warning, "Pos.Text.Caption"),
            BannerTone.Warning);
        limit.Margin = new Thickness(0.0, 6.0, 0.0, 0.0);
        return Ux.Group("payment-debt-limit", limit, warning);
    }

    private void PayDebt(Func<double> tip, DebtGuest guest, bool confirmed)
    {
        var ui = _host.State.Value;
        // Ignores the request while a debt call is busy or data is still loading.
        if (ui.Debt.Busy || ui.Debt.Loading)
        {
            return;
        }

        // If _shifts is null or has no shift matching _shiftId, both the shift id and the cashier
        // are passed as null.
        var shift = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
        _host.PayDebtAsync(tip(), shift?.Id, shift?.Cashier.Sub, guest, confirmed);
    }

    private static bool DebtConfirmable(DebtUiState st, Func<double> amount, bool enabled) =>
        enabled && !st.Busy && !st.Loading && amount() > 0d;

    private void SyncDebtConfirm(Button confirm, string label, DebtUiState st, Func<double> amount, bool enabled) =>
        SetButton(confirm, label, DebtConfirmable(st, amount, enabled) && st.Confirm is null);

    private Action? DebtConfirmAction(DebtUiState st, Func<double> amount, bool enabled,
        Func<double> tip, DebtGuest guest)
    {
        if (!DebtConfirmable(st, amount, enabled) || st.Confirm is not null)
        {
            return null;
        }

        // The first pay attempt is sent with confirmed set to false.
        return () => PayDebt(tip, guest, false);
    }

    private UIElement TipChip(int pct) =>
        TouchChip(pct == 0 ? PosAppStrings.PosTipNone : $"{pct}%", _tipPercent == pct, null, () =>
        {
            _tipPercent = pct;
            _customTip.Text = "";
            Render();
        });

    private void EditCustomTip()
    {
        _tipPercent = null;
        Render();
        // Focus is queued on the dispatcher at Input priority, so it runs after this handler and
        // its Render call have returned.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => _customTip.Focus()));
    }

    private CashTender.Result? PayCashResult(PayingState p) =>
        CashTender.Resolve(_cash.Text, Figures(p).Payable);

    private bool PayCanConfirm(PayingState p, bool payBlocked) =>
        CheckoutLogic.CanConfirm(payBlocked, _submitted, _method, PayCashResult(p)) && PayOptionsReady(p);

    private string PayConfirmLabel(PayingState p, string cur) =>
        PosAppStrings.PosMarkAsPaid + " · " + Ux.Price(Figures(p).Payable, cur);

    private object? CashChangeKey(PayingState p, string cur)
    {
        var cash = PayCashResult(p);
        // Change is only reported when the cash covers the total and leaves a positive change.
        // CashChangeView below uses the same test, so the key and the view appear together.
        if (cash is null || !cash.Enough || !(cash.Change > 0d))
        {
            return null;
        }

        return LiveKey.Of(cur, cash.Received, cash.Change);
    }

    private UIElement? CashChangeView(PayingState p, string cur)
    {
        var cash = PayCashResult(p);
        if (cash is null || !cash.Enough || !(cash.Change > 0d))
        {
            return null;
        }

        var line = MoneyUx.Numeric(Ux.Caption(
            $"{PosAppStrings.CashTenderReceived}: {Ux.Price(cash.Received, cur)} · {PosAppStrings.CashTenderChange(Ux.Price(cash.Change, cur))}"));
        line.Margin = new Thickness(0.0, 0.0, 0.0, 6.0);
        return line;
    }

    private UIElement? FxFootView(PayingState p, string cur)
    {
        var text = FxFootLine(p, cur);
        if (text is null)
        {
            return null;
        }

        var line = MoneyUx.Numeric(Ux.Caption(text));
        line.Margin = new Thickness(0.0, 0.0, 0.0, 6.0);
        return line;
    }

    private void SyncPayConfirm(Button confirm, PayingState p, bool payBlocked, string cur) =>
        SetButton(confirm, PayConfirmLabel(p, cur), PayCanConfirm(p, payBlocked));

    private Action? PayEnterAction(PayingState p, bool payBlocked)
    {
        if (!PayCanConfirm(p, payBlocked))
        {
            return null;
        }

        return Submit;
    }

    private void SyncCardManual(Button manual, PayingState p, bool payBlocked) =>
        SetButton(manual, PosAppStrings.WinPosCardManual, PayCanConfirm(p, payBlocked));
}
