using DravaTra.Money;
using DravaTra.Money.FiscalFirst;
using Garvora.Auth.UI;
using Garvora.Orders.Pay;

namespace DravaTra.Host;

/// <summary>
/// The payment sheet's state: whether it is open, the bill being paid, where the payment stands and its result
/// (currency, cash received, change, offline, training, paper extras), the stored-value tenders and a fiscal-first
/// receipt waiting for its payment.
/// </summary>
public sealed record CheckoutUi
{
    public static CheckoutUi Closed { get; } = new();

    public bool Open { get; init; }
    public PayingState? Paying { get; init; }
    public PaymentProgress? Progress { get; init; }

    /// <summary>Changes when the sheet's form must start over for the same bill.</summary>
    public int SheetKey { get; init; }
    public GiftCardUiState GiftCard { get; init; } = new();
    public CorporateUiState Corporate { get; init; } = new();
    public DebtUiState Debt { get; init; } = new();
    public FiscalFirstPending? FiscalFirst { get; init; }
    public bool FiscalFirstBusy { get; init; }
    public string ResultCurrency { get; init; } = "";
    public double? ResultCashReceived { get; init; }
    public double ResultChange { get; init; }
    public bool ResultOffline { get; init; }
    public bool ResultTraining { get; init; }
    public PaidPaper? ResultPaper { get; init; }
}

/// <summary>The corporate account charged on the bill: the account, the employee and client, and the amount in minor units.</summary>
public sealed record AppliedCorporate(string AccountId, string EmployeeName, string? ClientName, long RedeemedMinor);
