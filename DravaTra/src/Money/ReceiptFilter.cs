namespace DravaTra.Money;

/// <summary>
/// The receipts filter: free search, period, and the extra conditions under "More" (table, item,
/// card's last four, pay mode, discounted only).
/// </summary>
public sealed record ReceiptFilter
{
    /// <summary>Receipt or order number, cashier or table.</summary>
    public string Query { get; init; } = "";
    public ReceiptPeriod Period { get; init; }
    public DateOnly? From { get; init; }
    public DateOnly? To { get; init; }
    public string Table { get; init; } = "";
    /// <summary>Part of an item name.</summary>
    public string Item { get; init; } = "";
    public string Last4 { get; init; } = "";
    /// <summary>Pay mode (cash, card, giftcard, debt, other); empty for any.</summary>
    public string Pay { get; init; } = "";
    public bool Discount { get; init; }

    /// <summary>How many of the extra conditions are set.</summary>
    public int ExtraCount =>
        (Table.Trim().Length > 0 ? 1 : 0) + (Item.Trim().Length > 0 ? 1 : 0) + (Last4.Trim().Length > 0 ? 1 : 0)
        + (Pay.Length > 0 ? 1 : 0) + (Discount ? 1 : 0);

    /// <summary>True when anything narrows the list.</summary>
    public bool Active => Query.Trim().Length > 0 || Period != ReceiptPeriod.All || ExtraCount > 0;
}
