namespace DravaTra.Display;

public static class CustomerScreenRules
{
}
