namespace Garvora.Orders.Hall;

/// <summary>One hall of a location's floor plan: its elements in scheme cells.</summary>
public sealed class HallPlan
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public IReadOnlyList<FloorElement> Elements { get; init; } = [];
}
