using Garvora.Orders.Hall;

namespace Garvora.Core.Models;

/// <summary>A location's floor plan: its halls, each with the elements of its scheme.</summary>
public sealed class LocationFloorPlan
{
    public IReadOnlyList<HallPlan> Halls { get; init; } = [];
}
