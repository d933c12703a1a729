namespace DravaTra.Display;

public sealed class CustomerScreenTexts
{
}
