namespace DravaTra.Money;

public abstract record StoredValueKind
{
    public sealed record Membership : StoredValueKind;
}
