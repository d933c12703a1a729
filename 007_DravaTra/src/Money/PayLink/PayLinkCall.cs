namespace DravaTra.Money.PayLink;

public abstract record PayLinkCall
{
    public sealed record Ok : PayLinkCall;
    public sealed record Refused : PayLinkCall;
}
