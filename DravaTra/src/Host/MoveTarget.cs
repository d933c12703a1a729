namespace DravaTra.Host;

/// <summary>Where lines move: another open bill, or a free table (a new bill is opened there).</summary>
public abstract record MoveTarget
{
    private MoveTarget() { }

    public sealed record Order(string OrderId, string Label) : MoveTarget;
    public sealed record Table(string Id, string Name) : MoveTarget;
}

/// <summary>The targets offered: the location's other open bills and its free tables.</summary>
public sealed record MoveTargets(IReadOnlyList<MoveTarget.Order> OpenBills, IReadOnlyList<MoveTarget.Table> FreeTables)
{
    public static MoveTargets None { get; } = new([], []);
}
