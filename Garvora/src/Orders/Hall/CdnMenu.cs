namespace Garvora.Orders.Hall;

/// <summary>The published menu of a location.</summary>
public sealed class CdnMenu
{
    public IReadOnlyList<CdnCategory> Categories { get; init; } = [];
}
