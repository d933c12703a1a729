namespace DravaTra.Display;

public static class CustomerScreenCatalog
{
}
