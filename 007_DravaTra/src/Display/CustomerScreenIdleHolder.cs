namespace DravaTra.Display;

public sealed class CustomerScreenIdleHolder
{
}
