namespace Garvora.Orders.Bill;

/// <summary>
/// A table's bill as the pre-check prints it and the customer screen shows it: order and table, the lines, and
/// the sums (subtotal, discount, fees, tip, total) in the order's currency.
/// </summary>
public sealed record BillData(
    string OrderNumber, string? TableName, string Currency, IReadOnlyList<BillData.Line> Lines,
    double Subtotal, double Discount, double ServiceFee, double DeliveryFee, double PackagingFee, double Tip, double Total)
{
    /// <summary>A bill line: name, quantity, line amount and its printed choices.</summary>
    public sealed record Line(string Name, double Qty, double Amount, IReadOnlyList<string> Options);
}
