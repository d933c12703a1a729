namespace DravaTra.Money;

/// <summary>A row of a receipts page: the receipt without its lines and, for a sale, its refund state.</summary>
public sealed record ReceiptSummary(Receipt Receipt, RefundState? Refund);
