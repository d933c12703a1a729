namespace DravaTra.Money.PayLink;

/// <summary>The answer of a pay-link call: the link, or a refusal code ("contact", "save", "offline", ...).</summary>
public abstract record PayLinkCall
{
    public sealed record Ok(PayLinkView View) : PayLinkCall;

    public sealed record Refused(string Code) : PayLinkCall;
}
