using Garvora.Core.Models;

namespace Garvora.Orders.Hall;

/// <summary>What a tap on the table sheet picked: a table to take the order at, or a busy table's open bill.</summary>
public sealed record PosTablePick(PosTablePickKind Kind, TableCode Table, OrderSummary? Busy = null);

/// <summary>The kind of a table pick.</summary>
public enum PosTablePickKind
{
    /// <summary>The table becomes the ticket's table.</summary>
    Table,
    /// <summary>The table's open bill is opened.</summary>
    Busy,
}
