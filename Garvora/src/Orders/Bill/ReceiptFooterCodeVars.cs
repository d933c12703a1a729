namespace Garvora.Orders.Bill;

/// <summary>The values a receipt's footer code may name: order and receipt numbers, totals, the location and the receipt's time.</summary>
public sealed record ReceiptFooterCodeVars(
    string? OrderNumber, string? ReceiptNumber, double? OrderTotal, double? RoundedOrderTotal,
    string LocationId, string? LocationName, string? Time);
