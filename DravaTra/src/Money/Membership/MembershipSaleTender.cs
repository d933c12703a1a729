namespace DravaTra.Money.Membership;

/// <summary>How a membership is paid: all cash, all card, or split with <see cref="CashMinor"/> in cash and the rest by card.</summary>
public sealed record MembershipSaleTender(string Kind, long CashMinor = 0)
{
    public static MembershipSaleTender Cash { get; } = new("cash");
    public static MembershipSaleTender Card { get; } = new("card");

    public static MembershipSaleTender Split(long cashMinor) => new("split", cashMinor);
}
