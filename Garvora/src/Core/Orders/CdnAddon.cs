namespace Garvora.Core.Orders;

/// <summary>An add-on of a menu item (picked or not, any number of them), its price and its stop.</summary>
public sealed class CdnAddon : IStopListed
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public double Price { get; init; }
    public bool Stopped { get; init; }
    public DateTimeOffset? StoppedUntil { get; init; }
}
