namespace Garvora.Orders.Pay;

/// <summary>The packaging fee as its own receipt line: the printed label, the fee's own name and the amount.</summary>
public sealed record FiscalPackagingLine(string Label, string? FeeName, double Amount)
{
    /// <summary>The item id packaging lines carry on a receipt.</summary>
    public const string ItemId = "packaging";

    /// <summary>The receipt line (one piece at the fee); null when there is nothing to charge.</summary>
    public ReceiptItemInput? ReceiptItem()
    {
        var amount = Math.Round(Amount, 2, MidpointRounding.AwayFromZero);
        return amount > 0 ? new ReceiptItemInput(ItemId, Label, null, 1, amount, amount, null, null, null) : null;
    }
}
