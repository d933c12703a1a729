using System.Globalization;

namespace Garvora.Scan;

/// <summary>
/// The bill code printed under a pre-check is the order id itself. This tells such a code from an
/// item barcode (digits) by its shape, and names a bill for the cashier.
/// </summary>
public static class BillScanCode
{
    /// <summary>
    /// Whether the code has the shape of an order id: a GUID, a 24-digit hex object id or a
    /// 26-character ULID. Shop barcodes (EAN/UPC digits) never do.
    /// </summary>
    public static bool IsBillCode(string? code)
    {
        var c = code?.Trim() ?? "";
        if (Guid.TryParse(c, out _)) return true;
        if (c.Length == 24 && c.All(char.IsAsciiHexDigit)) return true;
        return c.Length == 26 && c.All(ch => char.IsAsciiDigit(ch) || char.IsAsciiLetterUpper(ch) && "ILOU".IndexOf(ch) < 0)
               && !c.All(char.IsAsciiDigit);
    }

    /// <summary>How a bill is named in messages: «№ 42», or the id's last six characters when it has no number.</summary>
    public static string Label(int orderNumber, string orderId) =>
        orderNumber > 0
            ? "№ " + orderNumber.ToString(CultureInfo.InvariantCulture)
            : "…" + (orderId.Length > 6 ? orderId[^6..] : orderId);
}
