namespace DravaTra.Display;

public sealed class CustomerScreenPicture
{
}
