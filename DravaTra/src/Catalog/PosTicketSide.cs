namespace DravaTra.Catalog;

/// <summary>The side of the screen the ticket column stands on.</summary>
public enum PosTicketSide
{
    Right,
    Left,
}
