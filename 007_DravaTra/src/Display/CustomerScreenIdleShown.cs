namespace DravaTra.Display;

public sealed class CustomerScreenIdleShown
{
}
