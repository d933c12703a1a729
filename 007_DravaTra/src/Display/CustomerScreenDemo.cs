namespace DravaTra.Display;

public static class CustomerScreenDemo
{
}
