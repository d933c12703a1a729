using Garvora.Core.Models;

namespace DravaTra.Money;

/// <summary>The bill the payment sheet is taking: the order, its currency, what is due, the cash discount and whether the till is offline.</summary>
public sealed record PayingState(OrderSummary Order, string Currency, double Due)
{
    public bool Offline { get; init; }
    /// <summary>Discount for paying cash, in percent; 0 when none.</summary>
    public double CashDiscountPercent { get; init; }
}
