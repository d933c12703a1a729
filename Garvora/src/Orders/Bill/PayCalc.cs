using Garvora.Core.Models;

namespace Garvora.Orders.Bill;

/// <summary>Bill arithmetic shared by the receipt and the paper bill.</summary>
public static class PayCalc
{
    /// <summary>
    /// The service charge on the discounted subtotal: a percentage of it, or the fixed amount; none without a fee
    /// or on a zero/negative base. Rounded to cents.
    /// </summary>
    public static double ServiceCharge(double discountedSubtotal, OrderServiceFee? fee)
    {
        if (fee is null || discountedSubtotal <= 0) return 0;
        if (fee.Percent is { } pct and > 0)
            return Math.Round(discountedSubtotal * pct / 100, 2, MidpointRounding.AwayFromZero);
        return fee.Amount is { } fixedAmount and > 0 ? Math.Round(fixedAmount, 2, MidpointRounding.AwayFromZero) : 0;
    }
}
