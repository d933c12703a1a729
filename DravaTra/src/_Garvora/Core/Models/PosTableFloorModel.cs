using DravaTra.Catalog;
using Garvora.Orders.Hall;

namespace Garvora.Core.Models;

/// <summary>One hall of the table sheet: its scheme and its bound places by element id.</summary>
public sealed record PosTableFloorHall(HallPlan Hall, IReadOnlyDictionary<string, PosTableFloorSpot> Spots)
{
    /// <summary>No place of the hall is bound to a table yet.</summary>
    public bool Empty => Spots.Count == 0;
}

/// <summary>
/// The table sheet's floor: the halls with their places, the tables on no scheme, the hall to
/// open first and the view to start in.
/// </summary>
public sealed record PosTableFloorModel(
    IReadOnlyList<PosTableFloorHall> Halls, IReadOnlyList<TableCode> Unplaced, int StartHall, PosTablePickView DefaultView)
{
    /// <summary>There is a scheme to show (at least one hall).</summary>
    public bool HasScheme => Halls.Count > 0;

    /// <summary>The place of element <paramref name="elementId"/> in any hall; null when it is not a bound place.</summary>
    public PosTableFloorSpot? SpotOf(string elementId) =>
        Halls.Select(h => h.Spots.GetValueOrDefault(elementId)).FirstOrDefault(s => s is not null);
}
