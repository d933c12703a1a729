namespace DravaTra.Display;

public static class CustomerScreen
{
}
