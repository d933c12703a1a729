using Garvora.Print;

namespace Garvora.Orders.Bill;

/// <summary>The footer code of a receipt paper (QR text with <c>{placeholders}</c>) filled for one print.</summary>
public static class ReceiptFooterCodes
{
    /// <summary>
    /// The code with <c>{orderNumber}</c>, <c>{billNumber}</c> / <c>{receiptNumber}</c>, <c>{orderTotal}</c>,
    /// <c>{roundedOrderTotal}</c>, <c>{locationId}</c>, <c>{locationName}</c>, <c>{time}</c> and <c>{kind}</c>
    /// (<paramref name="kind"/>: original, copy, refund) filled, then any <paramref name="more"/> names; null for a blank code.
    /// </summary>
    public static string? Expand(string? code, string kind, ReceiptFooterCodeVars vars, IReadOnlyDictionary<string, string?>? more)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var text = new PrintCodeVars(vars.OrderNumber, vars.ReceiptNumber, vars.OrderTotal, vars.RoundedOrderTotal,
                vars.LocationId, vars.LocationName, vars.Time).Fill(code)
            .Replace("{receiptNumber}", vars.ReceiptNumber ?? "", StringComparison.Ordinal)
            .Replace("{kind}", kind, StringComparison.Ordinal);
        foreach (var (name, value) in more ?? new Dictionary<string, string?>())
            text = text.Replace("{" + name + "}", value ?? "", StringComparison.Ordinal);
        return text.Trim();
    }
}
