namespace DravaTra.Money;

/// <summary>The stored value a sale receipt sold: a gift card or a membership. Refunding one closes it first.</summary>
public abstract record StoredValueKind
{
    public sealed record GiftCard : StoredValueKind;

    public sealed record Membership : StoredValueKind;
}
