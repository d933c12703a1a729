namespace DravaTra.Money.GiftReceipt;

/// <summary>A sale line on a gift receipt: its index on the sale, name, options and the quantity given.</summary>
public sealed record GiftReceiptLine(int Idx, string Name, string? Options, double Qty);
