namespace DravaTra.Display;

public abstract record CustomerDisplay
{
    public sealed record Labels : CustomerDisplay;
}
