namespace DravaTra.Money;

/// <summary>Where the ticket sits on the taking screen: a side column, beside the menu, or under it.</summary>
public enum PosTicketPlacement
{
    Side,
    Beside,
    Under,
}
