namespace Garvora.Orders.Logic;

/// <summary>How orders read on screen: prices and status captions.</summary>
public static class OrderDisplay
{
    /// <summary>An amount with the currency's decimals and sign ("1 250.00 ₽").</summary>
    public static string FormatPrice(double amount, string? currency) => Garvora.Orders.Bill.BillMoney.Format(amount, currency);

    /// <summary>
    /// The caption of an order status in the feed's strings: the order-type specific key
    /// (<c>status.delivery.ready</c>) first, then the general one (<c>status.ready</c>), else the raw status.
    /// </summary>
    public static string StatusLabel(IReadOnlyDictionary<string, string>? strings, string status, string? orderType)
    {
        var key = status.Trim().ToLowerInvariant();
        if (strings is not null)
        {
            if (!string.IsNullOrWhiteSpace(orderType)
                && strings.TryGetValue("status." + orderType.Trim().ToLowerInvariant() + "." + key, out var typed)
                && !string.IsNullOrWhiteSpace(typed))
                return typed;
            if (strings.TryGetValue("status." + key, out var plain) && !string.IsNullOrWhiteSpace(plain)) return plain;
        }
        return status;
    }
}
