namespace DravaTra.Money;

/// <summary>
/// A sale opened for refund from the history snapshot, with the receipts its remainder is counted
/// over (the sale and its refunds).
/// </summary>
public sealed class ReceiptRefundContext(Receipt sale, IReadOnlyList<Receipt> basis)
{
    public Receipt Sale { get; } = sale;
    public IReadOnlyList<Receipt> Basis { get; } = basis;
    /// <summary>Quantity still refundable per sale line.</summary>
    public IReadOnlyDictionary<int, double> Remaining => ReceiptsMath.RemainingByLine(Sale, Basis);
}
