using Garvora.Orders.Pay;

namespace Garvora.UI.Input;

/// <summary>The «next order after payment» rule of the desktop till.</summary>
public static class PosAutoNext
{
    /// <summary>
    /// Whether the pay screen closes by itself after <paramref name="done"/>: only with the setting
    /// on and the sale known, and not while the cashier still has something to do or show — change
    /// to hand back, a failed fiscal receipt, an offline payment to note, or a guest QR order.
    /// </summary>
    public static bool ShouldClosePc(bool enabled, PaymentProgress.Done done, PosAutoNextSale? sale) =>
        enabled && sale is not null
        && done.FiscalOk != false
        && !sale.Offline
        && !sale.Qr
        && !(done.Method == "cash" && sale.Change > 0.004);
}
