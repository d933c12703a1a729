namespace Garvora.Orders.Pay;

/// <summary>
/// The payment sheet's figures of a bill: the bill line, the tip, the cash discount (and whether it applies), the
/// quote they came from and what is payable.
/// </summary>
public sealed record PaySheetFigures(double BillLine, double Tip, double CashDiscount, bool DiscountApplied, PayQuote? Quote,
    double Payable);
