namespace DravaTra.Hotel;

/// <summary>Where a folio's guest stands, which decides between paying the balance and closing the folio.</summary>
public enum FolioStay
{
    /// <summary>The guest is in the room: only the balance can be paid.</summary>
    Active,
    /// <summary>The guest has left (or a newer stay took the room): the folio is settled and closed.</summary>
    Departure,
    /// <summary>A folio without a room (a bar tab): closed when paid.</summary>
    ClosedFolio,
    /// <summary>The rooms' state could not be read.</summary>
    Unknown,
}
