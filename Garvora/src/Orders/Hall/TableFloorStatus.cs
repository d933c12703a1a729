namespace Garvora.Orders.Hall;

/// <summary>The state a table is drawn in on the hall scheme.</summary>
public enum TableFloorStatus
{
    /// <summary>No bill, no reservation now.</summary>
    Free,
    /// <summary>A reservation holds the table now.</summary>
    Reserved,
    /// <summary>A reservation starts soon.</summary>
    Soon,
    /// <summary>A confirmed booking for later today.</summary>
    Booked,
    /// <summary>The reserved guests have arrived but no bill is open yet.</summary>
    Arriving,
    /// <summary>A bill is open with nothing sent yet.</summary>
    Occupied,
    /// <summary>The bill has lines sent to the kitchen.</summary>
    Ordered,
    /// <summary>The bill has been printed (precheck) and waits for payment.</summary>
    Invoiced,
}
