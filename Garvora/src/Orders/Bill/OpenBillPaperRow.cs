namespace Garvora.Orders.Bill;

/// <summary>An open bill on the open-bills paper: its label (#number), amount, table, tab note, waiter and opening time.</summary>
public sealed record OpenBillPaperRow(string Label, double Amount, string? HallMarker, string? Noted, string? WaiterName, string? OpenedText);
