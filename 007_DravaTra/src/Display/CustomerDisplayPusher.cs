namespace DravaTra.Display;

public sealed class CustomerDisplayPusher
{
}
