/*
 * Holds the printed words of a receipt copy: all eighteen positional labels must be given, while
 * Rounding and Donation keep English defaults unless set.
 */
namespace DravaTra.Money;

/// <summary>The words of a printed receipt copy.</summary>
public sealed record ReceiptCopyLabels(
    string Title, string ReceiptNumber, string Order, string Date, string Subtotal, string ServiceFee,
    string Tip, string Discount, string Total, string RefundTotal, string Refund, string Reason, string Payment,
    string PaymentCash, string PaymentCard, string PaymentOther, string Change, string NotFiscal)
{
    public string Rounding { get; init; } = "Rounding";
    public string Donation { get; init; } = "Donation";
}
