namespace DravaTra.Money.GiftCardLoad;

/// <summary>
/// How a gift card code opens before any money step: a live card that takes a load, a new card (in the
/// location's pool or a fresh one) that takes an activation, or a blocked code. <see cref="Kind"/> is the
/// operation it takes (<c>load</c>, <c>activate</c>); null when it takes none.
/// </summary>
public abstract record GiftCardLoadMode
{
    private GiftCardLoadMode() { }

    public abstract string? Kind { get; }

    /// <summary>A live card with its balance.</summary>
    public sealed record Load(string Last4, long BalanceMinor) : GiftCardLoadMode
    {
        public override string? Kind => "load";
    }

    /// <summary>A card not yet active; <see cref="InPool"/> when it is one of the location's printed cards.</summary>
    public sealed record Activate(bool InPool) : GiftCardLoadMode
    {
        public override string? Kind => "activate";
    }

    /// <summary>A code that takes no money (<c>invalid</c>, <c>expired</c>, <c>blocked</c>, <c>foreign</c>, <c>not_reloadable</c>).</summary>
    public sealed record Blocked(string Reason) : GiftCardLoadMode
    {
        public override string? Kind => null;
    }
}
