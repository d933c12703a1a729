using System.Globalization;

namespace Garvora.Orders.Logic;

/// <summary>Quantities as shown on tickets and tiles.</summary>
public static class QtyFormat
{
    /// <summary>A count without trailing zeros, at most three decimals: 2 → "2", 1.5 → "1.5", 0.125 → "0.125".</summary>
    public static string FormatQty(double qty) =>
        Math.Round(qty, 3, MidpointRounding.AwayFromZero).ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A line's quantity: weighed goods in kilograms with grams shown ("0.350 kg"), counted goods as a count.</summary>
    public static string FormatLineQty(double qty, bool soldByWeight) =>
        soldByWeight ? Math.Round(qty, 3, MidpointRounding.AwayFromZero).ToString("0.000", CultureInfo.InvariantCulture) + " kg"
        : FormatQty(qty);
}
