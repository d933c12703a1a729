using System.Runtime.CompilerServices;
using Garvora.Core.Orders;

namespace DravaTra.Paper;

/// <summary>
/// The order contract as printed — a flat, self-describing document the module
/// renders with no domain context.
/// </summary>
public sealed record OrderPrintSnapshot : System.IEquatable<OrderPrintSnapshot>
{
    /// <summary>Contract name of this document.</summary>
    public const string Contract = "order-print-snapshot";

    /// <summary>What this receipt prints and where it came from.</summary>
    public required string OrderId { get; init; }
    public required string TakenAt { get; init; }
    public long? Revision { get; init; }
    public required string BasedOn { get; init; }

    /// <summary>
    /// Not required, so a snapshot that leaves it unset reads as incomplete.
    /// </summary>
    public bool Complete { get; init; }

    /// <summary>
    /// Defaults to empty, so a snapshot built without warnings never holds null here; Lines and
    /// CancelledLines follow the same rule.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];

    public required SnapshotLocation Location { get; init; }
    public required SnapshotNumber Number { get; init; }
    public required SnapshotSource Source { get; init; }

    /// <summary>How the order is fulfilled, kept as a string.</summary>
    public required string Fulfillment { get; init; }

    /// <summary>The display label for the table; <c>null</c> when there is none.</summary>
    public string? TableLabel { get; init; }
    public required SnapshotState State { get; init; }
    public required SnapshotTimes Times { get; init; }
    public required SnapshotGuest Guest { get; init; }
    public SnapshotDelivery? Delivery { get; init; }
    public OrderCurbside? Curbside { get; init; }
    public required SnapshotNotes Notes { get; init; }
    public required SnapshotCutlery Cutlery { get; init; }
    /// <summary>
    /// Record equality compares these lists by reference, so two snapshots with equal lines are
    /// equal only when they share the same list instances.
    /// </summary>
    public IReadOnlyList<SnapshotLine> Lines { get; init; } = [];
    public IReadOnlyList<SnapshotLine> CancelledLines { get; init; } = [];
    public required SnapshotMoney Money { get; init; }
    public required SnapshotHandoff Handoff { get; init; }
}
