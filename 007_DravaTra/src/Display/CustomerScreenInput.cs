namespace DravaTra.Display;

public sealed record CustomerScreenInput
{
}
