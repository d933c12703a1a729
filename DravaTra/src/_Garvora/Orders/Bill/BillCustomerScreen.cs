using DravaTra.Display;
using Garvora.Orders.Logic;

namespace Garvora.Orders.Bill;

/// <summary>A table's bill as the customer screen shows it while the guest pays it by QR.</summary>
public static class BillCustomerScreen
{
    /// <summary>The words of the bill's sum lines, the amount due and the hint under the QR code.</summary>
    public sealed record Labels(string Discount, string Service, string Delivery, string Packaging, string Tip, string Total, string Due, string Hint);

    /// <summary>
    /// The customer screen's input for the bill: its lines (<c>name × qty  amount</c>), the discount and the fees that are
    /// not zero, and the due amount last; the QR code to pay with and its hint (<paramref name="hint"/>, else the labels').
    /// </summary>
    public static CustomerScreenInput QrPayInput(BillData bill, Labels labels, string url, string? hint, CustomerScreenSiteSource? site,
        string? workspaceId, string? placeName, string? locale)
    {
        string Money(double v) => BillMoney.Format(v, bill.Currency);
        var lines = bill.Lines.Select(l => $"{l.Name} × {QtyFormat.FormatQty(l.Qty)}  {Money(l.Amount)}").ToList();
        if (bill.Discount > 0) lines.Add($"{labels.Discount}  −{Money(bill.Discount)}");
        foreach (var (label, sum) in new[] { (labels.Service, bill.ServiceFee), (labels.Delivery, bill.DeliveryFee), (labels.Packaging, bill.PackagingFee), (labels.Tip, bill.Tip) })
            if (sum > 0) lines.Add($"{label}  {Money(sum)}");
        lines.Add($"{(string.IsNullOrWhiteSpace(labels.Due) ? labels.Total : labels.Due)}  {Money(bill.Total)}");
        return CustomerScreenInput.Of(lines, false, true, site, workspaceId, placeName, locale,
            new CustomerScreenTicket.Qr(url, string.IsNullOrWhiteSpace(hint) ? labels.Hint : hint));
    }
}
