namespace Garvora.Orders.Taking;

/// <summary>How a ticket line's quantity is entered.</summary>
public enum TicketLineKind
{
    /// <summary>Counted pieces.</summary>
    Piece,
    /// <summary>Weighed on the scale.</summary>
    Measured,
    /// <summary>The quantity or price is asked when the line is added.</summary>
    Ask,
    /// <summary>Sold by the piece but priced by weight (crayfish, seafood by the kilo).</summary>
    Crayfish,
}
