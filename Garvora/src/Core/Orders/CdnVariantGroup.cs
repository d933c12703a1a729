namespace Garvora.Core.Orders;

/// <summary>A variant group of a menu item (size, dough, ...): exactly one of its variants is sold with the item.</summary>
public sealed class CdnVariantGroup
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public IReadOnlyList<CdnVariant> Variants { get; init; } = [];
}

/// <summary>One variant of a group: what it adds to the item's price, whether it is the group's default, and its stop.</summary>
public sealed class CdnVariant : IStopListed
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public double Price { get; init; }
    public bool IsDefault { get; init; }
    public bool Stopped { get; init; }
    public DateTimeOffset? StoppedUntil { get; init; }
}
