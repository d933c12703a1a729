namespace Garvora.Orders.Bill;

/// <summary>What became of a receipt copy printed on the fiscal register.</summary>
public abstract record KktCopyOutcome
{
    private KktCopyOutcome() { }

    public sealed record Printed : KktCopyOutcome;
    /// <summary>The register cannot print a copy of a past receipt.</summary>
    public sealed record Unsupported : KktCopyOutcome;
    /// <summary>The copy failed; <paramref name="Reason"/> is a reason code ("offline") or the register's text.</summary>
    public sealed record Failed(string Reason) : KktCopyOutcome;
}
