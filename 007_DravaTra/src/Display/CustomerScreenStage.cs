namespace DravaTra.Display;

public sealed class CustomerScreenStage
{
}
