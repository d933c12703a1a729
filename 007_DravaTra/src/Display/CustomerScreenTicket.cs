namespace DravaTra.Display;

public sealed class CustomerScreenTicket
{
}
