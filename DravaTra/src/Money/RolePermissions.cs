namespace DravaTra.Money;

/// <summary>What an operator may do on the till without a manager.</summary>
public sealed record RolePermissions
{
    public bool CanVoid { get; init; }
    /// <summary>May approve other people's gated actions on the PIN pad.</summary>
    public bool CanApprove { get; init; }
    public bool CanAttachGuest { get; init; }
    public bool CanAdjustPayment { get; init; }
    public bool ReprintNeedsApproval { get; init; }
    /// <summary>Largest discount, in percent, given without approval.</summary>
    public double MaxDiscountPercent { get; init; }
}
