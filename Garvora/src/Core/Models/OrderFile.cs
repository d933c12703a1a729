namespace Garvora.Core.Models;

/// <summary>The full order file (lines, fees, tax, payment) as stored in the orders bucket.</summary>
public sealed class OrderFile : WireModel
{
    public string OrderId { get; init; } = "";
    /// <summary>The file's revision: it grows with every change, so a stale copy can be told apart.</summary>
    public long OrderRevision { get; init; }
    public string? Currency { get; init; }
    /// <summary>The order's status as the file holds it (<c>pending</c>, <c>preparing</c>, <c>ready</c>, ...).</summary>
    public string? Status { get; init; }
    public List<OrderItem> Items { get; init; } = [];
    public double? DiscountAmount { get; init; }
    public double? CouponDiscount { get; init; }
    public double TipAmount { get; init; }
    public string? PaymentMethod { get; init; }
    public string? QrCode { get; init; }
    public string? QrCodeName { get; init; }
    public OrderServiceFee? ServiceFee { get; init; }
    public OrderTaxStamp? Tax { get; init; }
    public OrderDeliveryInfo? Delivery { get; init; }
    public OrderPackagingFee? PackagingFee { get; init; }
    /// <summary>The bill total in major units.</summary>
    public double? TotalAmount { get; init; }
    /// <summary>What is still due, in minor units, as the server worked it out; null when it did not.</summary>
    public long? AmountDueMinor { get; init; }
    /// <summary>The payments taken on the bill so far (parts paid at the register or online).</summary>
    public OrderPosPayment? PosPayment { get; init; }
}

/// <summary>The payment record of an order: the parts paid so far.</summary>
public sealed record OrderPosPayment(IReadOnlyList<OrderPayPartial>? Partials);

/// <summary>One part paid on a bill: its id, method (<c>cash</c>, <c>card</c>, <c>online</c>, ...) and amount in minor units, tip apart.</summary>
public sealed record OrderPayPartial(string? Id, string? Method, long AmountMinor);

/// <summary>Service charge of an order: a percentage of the discounted subtotal, or a fixed amount.</summary>
public sealed record OrderServiceFee(double? Percent, double? Amount);

/// <summary>The add-on tax stamped on the order when it was placed: name, rate (%) and whether prices include it.</summary>
public sealed record OrderTaxStamp(string? Name, double Rate, bool Included);

/// <summary>Delivery of an order: the fee charged and the address.</summary>
public sealed record OrderDeliveryInfo(double? Fee, string? Address);
