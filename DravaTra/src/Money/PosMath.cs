namespace DravaTra.Money;

/// <summary>Bounds of amounts typed at the till.</summary>
public static class PosMath
{
    /// <summary>The largest amount the numpad accepts.</summary>
    public const double AmountMax = 9_999_999.99;
}
