using Garvora.Core.Models;
using Garvora.Sync;

namespace DravaTra.Money;

/// <summary>A cash shift of a location: who holds it, its movements and, once closed, its Z report.</summary>
public sealed record CashShiftRecord
{
    public string Id { get; init; } = "";
    public string? LocationId { get; init; }
    /// <summary>"open" or "closed".</summary>
    public string Status { get; init; } = "open";
    public StaffIdentity Cashier { get; init; } = new("", null, null);
    public string OpenedAt { get; init; } = "";
    public string? ClosedAt { get; init; }
    public double OpeningFloat { get; init; }
    public IReadOnlyList<CashMovement> Movements { get; init; } = [];
    /// <summary>The Z report of a closed shift.</summary>
    public CashReport? Report { get; init; }
    /// <summary>True while the shift's last change waits in the sync journal.</summary>
    public bool Pending { get; init; }

    public bool IsOpen => Status == "open";

    /// <summary>The closing time under the name the shift pickers read; null while open.</summary>
    public string? Closed => ClosedAt;
}
