using Garvora.Core.Models;

namespace Garvora.Orders.Hall;

/// <summary>A bound place on the table sheet's scheme: its table, status, the open bills on it and the badge text (bill count).</summary>
public sealed record PosTableFloorSpot(
    string ElementId, TableCode Table, TableFloorView View, IReadOnlyList<OrderSummary> Orders,
    OrderSummary? Busy, string? Badge, bool Selected);
