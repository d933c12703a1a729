namespace DravaTra.Display;

public sealed class CustomerDisplayClient
{
}
