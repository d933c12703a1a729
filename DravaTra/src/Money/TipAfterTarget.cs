namespace DravaTra.Money;

/// <summary>A paid order the guest may still tip: where, which shift, the subtotal the presets count from, the methods offered and what was added so far.</summary>
public sealed record TipAfterTarget(string OrderId, int OrderNumber, string LocationId, string? ShiftId,
    string Currency, double Subtotal, IReadOnlyList<string> Methods, IReadOnlyList<int> Presets)
{
    /// <summary>Tip already added after payment.</summary>
    public double Added { get; init; }
}
