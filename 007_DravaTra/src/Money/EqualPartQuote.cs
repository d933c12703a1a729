namespace DravaTra.Money;

public abstract record EqualPartQuote
{
    public sealed record Ready : EqualPartQuote;
    public sealed record Refused : EqualPartQuote;
    public sealed record WholeRemainder : EqualPartQuote;
}
