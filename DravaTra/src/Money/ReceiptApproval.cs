namespace DravaTra.Money;

/// <summary>
/// A manager's approval stamped on a gated action (refund, discount, reprint, ...): who approved,
/// the wire kind (<see cref="ApprovalKinds.Wire"/>), what it was for and when.
/// </summary>
public sealed class ReceiptApproval
{
    public string BySub { get; init; } = "";
    public string? ByName { get; init; }
    public string? ByRole { get; init; }
    public string Kind { get; init; } = "";
    public string? Detail { get; init; }
    /// <summary>ISO time of the approval.</summary>
    public string? At { get; init; }
    /// <summary>The approver's session ticket, when the PIN check issued one.</summary>
    public string? Ticket { get; init; }
}
