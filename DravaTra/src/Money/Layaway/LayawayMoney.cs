namespace DravaTra.Money.Layaway;

/// <summary>A layaway's money in minor units: the order total and what was paid on it.</summary>
public sealed record LayawayMoney(long TotalMinor, long PaidMinor)
{
    /// <summary>What is still to pay, never below zero.</summary>
    public long RemainingMinor => Math.Max(0, TotalMinor - PaidMinor);
}
