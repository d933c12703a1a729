namespace Garvora.Orders.Taking;

/// <summary>Numbers that may be missing.</summary>
public static class DoubleNumberExtensions
{
    /// <summary>The number, or the fallback when it is missing, NaN or infinite.</summary>
    public static double ToNumber(this double? value, double fallback) =>
        value is { } v && double.IsFinite(v) ? v : fallback;
}
