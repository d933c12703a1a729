/*
 * Builds the gift voucher slip as a PaperInput. The subtitle holds the location, plus order and
 * date lines when those are present. Items and money are formatted with BillMoney in the data's
 * currency. The totals run from the sale to the coupon code and amount, and the code prints again
 * as the QR.
 */
using System.Globalization;
using Garvora.Core.Support;
using Garvora.Orders.Bill;

namespace DravaTra.Money.Paper;

/// <summary>The gift voucher slip of a sold gift card: the sale, then the coupon with its code as text and QR.</summary>
public static class VoucherPaper
{
    public static PrintDocument Build(VoucherData d, PrintDocApplied? ap)
    {
        var l = d.Labels;
        string M(double v) => BillMoney.Format(v, d.Currency);
        var sub = new List<string> { d.LocationName };
        if (!string.IsNullOrEmpty(d.OrderNumber)) sub.Add($"{l.Order} #{d.OrderNumber}");
        if (!string.IsNullOrEmpty(d.DateText)) sub.Add($"{l.Date}: {d.DateText}");
        // A pay method outside the three known ones prints the Other label.
        var pay = d.PayMethod switch { "cash" => l.Cash, "card" => l.Card, "giftcard" => l.GiftCard, _ => l.Other };
        var totals = new List<PaperTotal>();
        // The subtotal row shows only when it differs from the total by more than 0.004. For
        // example, 10.00 against 9.50 adds it, while 10.00 against 10.003 does not.
        if (Math.Abs(d.Subtotal - d.Total) > 0.004) totals.Add(new(l.Subtotal, M(d.Subtotal)));
        totals.Add(new(l.Total, M(d.Total), Bold: true));
        totals.Add(new(l.Payment, pay));
        totals.Add(new(d.Coupon.CodeLabel, d.Coupon.Code, Large: true, Bold: true));
        totals.Add(new(d.Coupon.AmountLabel, M(d.Coupon.Amount), Bold: true));
        // An empty location name is dropped by the subtitle filter, just like the lines added only
        // when present.
        return new PaperInput
        {
            Title = d.Coupon.Title,
            Subtitle = string.Join("\n", sub.Where(s => s.Length > 0)),
            Items = d.Items.Select(i => new PaperItem(i.Name, M(i.Total), i.Quantity)).ToList(),
            Totals = totals,
            Qr = d.Coupon.Code,
            Footer = l.Thanks,
        }.Build(ap);
    }
}
