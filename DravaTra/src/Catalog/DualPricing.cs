namespace DravaTra.Catalog;

/// <summary>Money arithmetic shared by the cash and card prices of a location.</summary>
public static class DualPricing
{
    /// <summary>Rounds to cents, halves away from zero, so float residue never shows in a total.</summary>
    public static double Round2(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
