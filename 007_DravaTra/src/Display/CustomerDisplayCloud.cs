namespace DravaTra.Display;

public static class CustomerDisplayCloud
{
}
