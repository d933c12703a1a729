using Garvora.Orders.Pay;

namespace DravaTra.Money;

/// <summary>A sale receipt to record in the registry, e.g. one backfilled from an order file.</summary>
public sealed class RecordReceiptInput
{
    public string LocationId { get; init; } = "";
    public string? OrderId { get; init; }
    public string? OrderNumber { get; init; }
    public string? TableLabel { get; init; }
    public IReadOnlyList<ReceiptItemInput> Items { get; init; } = [];
    public double Subtotal { get; init; }
    public double ServiceFee { get; init; }
    public double Tip { get; init; }
    public double Total { get; init; }
    public string? Currency { get; init; }
    public ReceiptAudit? Audit { get; init; }
    /// <summary>How the sale was paid (the payment the receipt records).</summary>
    public DravaTra.Sync.ReceiptPayMethod PayMethod { get; init; }
}
