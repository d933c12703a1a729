namespace DravaTra.Display;

public sealed class CustomerScreenImageCache
{
}
