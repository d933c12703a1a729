namespace Garvora.Sync;

/// <summary>
/// A cash movement of a shift as the shift journal carries it: money put in, paid out or dropped
/// (<see cref="Type"/> is the wire name, <c>pay_in</c>, <c>pay_out</c>, <c>drop</c>), with the
/// supplier details of a pay-out when there are any.
/// </summary>
public sealed record CashMovement
{
    public string Id { get; init; } = "";
    public string Type { get; init; } = "";
    public double Amount { get; init; }
    public string? Reason { get; init; }
    /// <summary>When it happened (ISO 8601).</summary>
    public string At { get; init; } = "";
    public string? Category { get; init; }
    /// <summary>Who was paid (free text) and, when linked, the supplier's id.</summary>
    public string? Counterparty { get; init; }
    public string? SupplierId { get; init; }
    /// <summary>The invoice or deposit document the movement settles.</summary>
    public string? DocNumber { get; init; }
}
