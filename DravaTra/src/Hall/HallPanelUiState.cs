using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Hall;

/// <summary>
/// The hall panel's state for one location: its tables, floor plan, reservations and manual table
/// statuses, the tab shown, loading and errors, when the shown data is a local copy (Unix ms), and
/// which reservations have a request in flight.
/// </summary>
public sealed record HallPanelUiState
{
    public string? LocationId { get; init; }
    public string Tab { get; init; } = HallTab.Scheme;
    public bool Loading { get; init; }
    public bool LoadFailed { get; init; }
    public string? Error { get; init; }
    /// <summary>Set when the reservations shown come from the local copy: the copy's fetch time.</summary>
    public long? CopyAtMs { get; init; }
    public LocationFloorPlan? Floorplan { get; init; }
    public IReadOnlyList<TableCode> TableCodes { get; init; } = [];
    public IReadOnlyList<Reservation> Reservations { get; init; } = [];
    /// <summary>Table code id → status staff set by hand (cleaning, closed, …).</summary>
    public IReadOnlyDictionary<string, string> TableStatusDoc { get; init; } = new Dictionary<string, string>();
    public IReadOnlySet<string> BusyReservationIds { get; init; } = new HashSet<string>();
    public bool CreatingReservation { get; init; }
}
