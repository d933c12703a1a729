using System.Globalization;

namespace DravaTra.Money;

/// <summary>Plain money and number text for inputs.</summary>
public static class PosMoney
{
    /// <summary>At most two decimals, no grouping, a dot: 12.5 → "12.5", 3 → "3".</summary>
    public static string FormatPlain(double value) =>
        Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.##", CultureInfo.InvariantCulture);
}
