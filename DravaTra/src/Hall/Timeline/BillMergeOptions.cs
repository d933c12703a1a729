using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Hall.Timeline;

/// <summary>What the merge sheet offers: bring another bill's items here or move these there, or move this bill to a table.</summary>
public enum BillMergeKind { MergeBill, TransferBill, MergeTable, TableBills = MergeTable }

/// <summary>Another open bill of the location: the order, its label, how many items and its amount.</summary>
public sealed record BillMergeBill(OrderSummary Order, string Label, int Items, double Amount);

/// <summary>The cashier's pick on the merge sheet: the kind, and the bill or the table it concerns.</summary>
public sealed record BillMergeChoice(BillMergeKind Kind, BillMergeBill? Bill, TableCode? Table);

/// <summary>The two bills of a merge: the one whose items move, the one they move into, and the note recorded with it.</summary>
public sealed record BillMergePair(OrderSummary Source, OrderSummary Target, string Note);

/// <summary>The merge sheet's content: the current bill and its label, the other open bills and the free tables.</summary>
public sealed record BillMergeOptions(OrderSummary Current, string CurrentLabel, IReadOnlyList<BillMergeBill> Bills, IReadOnlyList<TableCode> Tables);
