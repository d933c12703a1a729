using System.Globalization;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// A line of a refund without a receipt, as typed: a menu item (its id and variant) or a free amount with a
/// name. Quantity and price stay as the cashier typed them; <see cref="Qty"/> and <see cref="Price"/> read
/// them (NaN when they are not numbers).
/// </summary>
public sealed record NoReceiptLine(string Key, string Name, string QtyText, string PriceText, bool Free,
    string? ItemId = null, string? VariantId = null)
{
    public double Qty => Read(QtyText);
    public double Price => Read(PriceText);

    /// <summary>A line that can be refunded: a name, a quantity and a price above zero.</summary>
    public bool Valid => !string.IsNullOrWhiteSpace(Name) && Qty > 0 && Price > 0;

    private static double Read(string text) =>
        double.TryParse(text.Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        && double.IsFinite(v) ? v : double.NaN;
}
