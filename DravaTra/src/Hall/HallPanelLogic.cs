using Garvora.Orders.Hall;

namespace DravaTra.Hall;

/// <summary>What a reservation card offers in its status.</summary>
public sealed record ReservationActions(bool CanConfirm, bool CanSeat, bool CanOpenTicket, bool CanComplete, bool CanNoShow, bool CanCancel);

/// <summary>The hall panel's rules for reservations.</summary>
public static class HallPanelLogic
{
    /// <summary>
    /// Actions by status: a new booking can be confirmed; a booked, confirmed or arrived guest can
    /// be seated, marked no-show (not once arrived) or cancelled; a seated one gets a ticket and can
    /// be completed; finished bookings offer nothing.
    /// </summary>
    public static ReservationActions ReservationActions(Reservation r) => (r.Status ?? "pending").ToLowerInvariant() switch
    {
        "pending" or "booked" => new(true, true, false, false, true, true),
        "confirmed" => new(false, true, false, false, true, true),
        "arrived" => new(false, true, false, false, false, true),
        "seated" => new(false, false, true, true, false, false),
        _ => new(false, false, false, false, false, false),
    };
}
