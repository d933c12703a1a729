namespace Garvora.Orders.Bill;

/// <summary>The bill code printed under a bill so the bill can be scanned back in: the order id and its caption.</summary>
public sealed class BillCodeLine
{
    private BillCodeLine(string code, string? caption) { Code = code; Caption = caption; }

    /// <summary>The scannable code (the order id).</summary>
    public string Code { get; }
    public string? Caption { get; }

    /// <summary>The line when the bill code block is on and the order has an id; otherwise null (nothing printed).</summary>
    public static BillCodeLine? Of(bool enabled, string? orderId, string? caption) =>
        enabled && !string.IsNullOrWhiteSpace(orderId) ? new BillCodeLine(orderId.Trim(), caption) : null;
}
