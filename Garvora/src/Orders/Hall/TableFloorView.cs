namespace Garvora.Orders.Hall;

/// <summary>How one table is drawn on the hall scheme: its status and badges.</summary>
public sealed record TableFloorView(TableFloorStatus Status, IReadOnlyList<TableFloorBadge> Badges);
