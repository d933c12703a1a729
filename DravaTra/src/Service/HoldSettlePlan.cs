using DravaTra.Hotel;

namespace DravaTra.Service;

/// <summary>What settling a folio does with its card hold.</summary>
public abstract record HoldSettlePlan
{
    private HoldSettlePlan() { }

    /// <summary>The amount due (<paramref name="AmountMinor"/>) is more than <paramref name="Hold"/> can capture.</summary>
    public sealed record Exceeds(long AmountMinor, PosFolioHold Hold) : HoldSettlePlan;
}
