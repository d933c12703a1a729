namespace Garvora.Orders.Pay;

/// <summary>
/// The cloud's figures of a bill for one pay method: the bill discount, the add-on tax with its caption, what is
/// already paid, and the cash rounding correction (null when cash is not rounded).
/// </summary>
public sealed record PayQuote(double OrderDiscount, double Tax, string? TaxCaption, double Paid, double? CashRounding);
