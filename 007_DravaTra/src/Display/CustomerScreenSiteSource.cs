namespace DravaTra.Display;

public sealed class CustomerScreenSiteSource
{
}
