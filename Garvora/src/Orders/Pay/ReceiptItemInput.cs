namespace Garvora.Orders.Pay;

/// <summary>
/// A line of a receipt being recorded: item id, printed name, option note, quantity, unit price and line total,
/// the tax group and marking code when the line has them, and the unit price of a child (modifier) line.
/// </summary>
public sealed record ReceiptItemInput(
    string ItemId, string Name, string? Note, double Quantity, double UnitPrice, double LineTotal,
    string? TaxGroup, string? MarkCode, double? ChildUnitPrice);
