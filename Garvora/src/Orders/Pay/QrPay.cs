using Garvora.Core.Models;

namespace Garvora.Orders.Pay;

/// <summary>What the pay-by-QR flow reads from an order's payments.</summary>
public static class QrPay
{
    /// <summary>True for a part the guest paid online (by the QR or pay link) rather than at the register.</summary>
    public static bool IsOnlinePart(OrderPayPartial part) => string.Equals(part.Method, "online", StringComparison.OrdinalIgnoreCase);
}
