using System.Globalization;

namespace DravaTra.Money;

/// <summary>The bill QR on the ticket dock: what the guest's phone scans, and the number shown under it.</summary>
public static class PosBillQr
{
    /// <summary>The guest-app link to the order's bill; null without an order id.</summary>
    public static string? Payload(string? orderId) =>
        string.IsNullOrWhiteSpace(orderId) ? null : "dravatra://bill/" + Uri.EscapeDataString(orderId.Trim());

    /// <summary>"№ 42", or the id's last six characters when the order has no number yet.</summary>
    public static string Number(int orderNumber, string orderId) => orderNumber > 0
        ? "№ " + orderNumber.ToString(CultureInfo.InvariantCulture)
        : "№ " + orderId[^Math.Min(6, orderId.Length)..].ToUpperInvariant();
}
