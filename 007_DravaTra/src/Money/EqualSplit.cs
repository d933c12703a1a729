namespace DravaTra.Money;

public abstract record EqualSplit
{
    public sealed record Share : EqualSplit;
}
