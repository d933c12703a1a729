namespace Garvora.Orders.Hall;

/// <summary>Marks drawn around a table on the hall scheme, next to its status.</summary>
public enum TableFloorBadge
{
    /// <summary>A reservation holds the table now.</summary>
    Reserved,
    /// <summary>A reservation starts within the warning window.</summary>
    ReservationSoon,
    /// <summary>The reserved guests are arriving (marked arrived, not seated at a bill yet).</summary>
    Arriving,
    /// <summary>The table is blocked for seating.</summary>
    Blocked,
    /// <summary>The table needs the staff (cleaning, a call).</summary>
    NeedsAttention,
    /// <summary>The bill was printed and the guests can pay.</summary>
    ReadyToPay,
}
