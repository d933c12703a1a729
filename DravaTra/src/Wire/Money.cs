namespace DravaTra.Wire;

/// <summary>An amount as the order wire carries it: whole minor units (cents, kopecks).</summary>
public sealed record Money(long Minor)
{
    /// <summary>The amount in major units for a currency with <paramref name="decimals"/> minor digits.</summary>
    public decimal Major(int decimals = 2) => Minor / (decimal)Math.Pow(10, decimals);
}
