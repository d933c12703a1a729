namespace Garvora.Orders.Pay;

/// <summary>A cash + card split against the due: balanced, over by an amount, or an amount still remaining.</summary>
public abstract record PosMixedStatus
{
    private PosMixedStatus() { }

    public sealed record Balanced : PosMixedStatus;
    public sealed record Over(double Amount) : PosMixedStatus;
    public sealed record Remaining(double Amount) : PosMixedStatus;
}
