namespace Garvora.Core.Orders;

/// <summary>One option of a modifier group: its price, whether it comes picked, and its stop.</summary>
public sealed class CdnModifierOption : IStopListed
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public double Price { get; init; }
    /// <summary>Picked when the dish is first opened.</summary>
    public bool IsDefault { get; init; }
    public bool Stopped { get; init; }
    public DateTimeOffset? StoppedUntil { get; init; }
}
