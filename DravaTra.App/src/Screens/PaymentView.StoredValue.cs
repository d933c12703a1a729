using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Money;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>
    /// The tip of the bill on the sheet right now. The stored-value sections hand it to the host, which
    /// suggests and caps amounts against the bill plus this tip.
    /// </summary>
    double DueAmount(PayingState p) => Figures(p).Tip;

    /// <summary>What the bill asks now, tip and options included: the due of the split and of the tab.</summary>
    double MixedDue(PayingState p) => Figures(p).Payable;

    // Read when the button is pressed, not when the section was built, so a tip changed since then counts.
    double TipNow() => _host.State.Value.Paying is { } p ? DueAmount(p) : 0d;

    /// <summary>The amount typed into a stored-value box; 0 while it is empty or does not read as money.</summary>
    static double PaymentValidate(string text) => CashTender.Parse(text) is { } v && v > 0 ? v : 0d;

    void LookupGiftCard() => GiftCardLookup(TipNow);
    void ApplyGiftCard() => GiftCardApply(TipNow);
    void LookupCorporate() => CorporateLookup(TipNow);
    void ApplyCorporate() => CorporateApply(TipNow);

    /// <summary>Takes the typed phone and name as the tab's guest; an invalid phone only raises the error line.</summary>
    void DebtCreateGuest(DebtUiState st)
    {
        // Nothing is created while the ledger loads: the guest could not be matched against it yet.
        if (st.Loading) return;
        ApplyDebtGuest();
    }

    void ChangeDebtCustomer() => ClearDebtGuest();

    /// <summary>The new-guest card's status: the invalid-phone line once a create was refused; nothing while the ledger loads.</summary>
    UIElement? DebtRoloStatus(DebtUiState st) => st.Loading ? null : DebtPhoneError();

    /// <summary>Books the bill on the picked guest's tab; <paramref name="force"/> answers the over-limit question with yes.</summary>
    void SubmitDebt(bool force = false)
    {
        if (_debtGuest is not { } guest) return;
        PayDebt(TipNow, guest, force);
    }

    /// <summary>Drops the over-limit question and repaints, leaving the guest picked.</summary>
    void ClearDebtConfirm(DebtUiState st)
    {
        if (st.Confirm is null && _host.State.Value.Debt.Confirm is null) return;
        _host.DebtConfirmDismiss();
        Render();
    }

    /// <summary>The picked guest's last tab entry: what was put on the tab (or repaid) and when; nothing without one.</summary>
    UIElement? DebtLastTransactionView(DebtRecord? last, string cur)
    {
        if (last is null || _debtGuest is not { } guest || last.Phone != guest.Phone) return null;
        // A negative entry is a repayment; it shows as a plain amount with its date.
        var at = last.At.Length > 10 ? last.At[..10] : last.At;
        var text = (last.Amount < 0 ? "↩ " : "") + Ux.Price(Math.Abs(last.Amount), cur) + (at.Length > 0 ? " · " + at : "");
        var line = Ux.Caption(text);
        line.Margin = new Thickness(0, 4, 0, 0);
        return Ux.Group("payment-debt-last", line, text);
    }

    /// <summary>The amount going on the tab and, when it breaks the location's limit, the warning.</summary>
    UIElement? DebtOpsStatus(DebtUiState st, string cur)
    {
        if (_debtGuest is not { } guest || _host.State.Value.Paying is not { } p) return null;
        double Amount() => MixedDue(p);
        var balance = Debts.BalanceOf(st.Records, guest.Phone);
        var col = Ux.Column(0, DebtAmountRow(Amount, cur));
        if (DebtLimitView(st, cur, Amount, balance) is { } limit) col.Children.Add(limit);
        return col;
    }
}
