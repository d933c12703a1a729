using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using DravaTra.Money.Paper;

namespace DravaTra.Money;

/// <summary>A non-fiscal copy of a recorded receipt for the receipt printer.</summary>
public static class ReceiptCopy
{
    /// <summary>Document kind of the copy: refunds and sales have their own print settings.</summary>
    public static string KindOf(Receipt rc) => rc.Type == "refund" ? "pos.refund" : "pos.receipt";

    /// <summary>A print operation id of one copy; every reprint is a new job.</summary>
    public static string NewOpId(string receiptId, string? suffix) =>
        $"copy-{receiptId}-{Guid.NewGuid():N}" + (string.IsNullOrEmpty(suffix) ? "" : "-" + suffix);

    /// <summary>Labels in two languages, "first / second" where they differ.</summary>
    public static ReceiptCopyLabels DualLabels(ReceiptCopyLabels a, ReceiptCopyLabels b)
    {
        static string D(string x, string y) => string.IsNullOrWhiteSpace(y) || x == y ? x : x + " / " + y;
        return new ReceiptCopyLabels(D(a.Title, b.Title), D(a.ReceiptNumber, b.ReceiptNumber), D(a.Order, b.Order),
            D(a.Date, b.Date), D(a.Subtotal, b.Subtotal), D(a.ServiceFee, b.ServiceFee), D(a.Tip, b.Tip),
            D(a.Discount, b.Discount), D(a.Total, b.Total), D(a.RefundTotal, b.RefundTotal), D(a.Refund, b.Refund),
            D(a.Reason, b.Reason), D(a.Payment, b.Payment), D(a.PaymentCash, b.PaymentCash), D(a.PaymentCard, b.PaymentCard),
            D(a.PaymentOther, b.PaymentOther), D(a.Change, b.Change), D(a.NotFiscal, b.NotFiscal))
        {
            Rounding = D(a.Rounding, b.Rounding),
            Donation = D(a.Donation, b.Donation),
        };
    }

    /// <summary>
    /// The receipt with each line's second-language name added ("Soup / Суп"), read from the menu
    /// names under "{itemId}:{lang}". Without a second language the receipt is returned as is.
    /// </summary>
    public static Receipt WithSecondNames(Receipt rc, MenuNames? names, string? second)
    {
        if (string.IsNullOrWhiteSpace(second) || names is null) return rc;
        return rc with
        {
            Items = rc.Items.Select(i => i.ItemId is { } id && names.Items.TryGetValue(id + ":" + second, out var n)
                && !string.IsNullOrWhiteSpace(n) && n != i.Name ? i with { Name = i.Name + " / " + n } : i).ToList(),
        };
    }

    /// <summary>
    /// The copy: title and "not fiscal", location, number/order/date, the lines, the totals (rounding
    /// and donation as printed on the original), the tenders, a refund's reason, the branding lines,
    /// the loyalty claim QR and the footer code.
    /// </summary>
    public static PrintDocument Build(Receipt rc, string locationName, ReceiptCopyLabels l, string currency,
        string? dateText, int width, PayQrLine? claimQr, IReadOnlyList<string> lines, bool bigTotal, string? footer,
        PrintDocApplied? doc)
    {
        var cur = rc.Currency ?? currency;
        string M(double v) => BillMoney.Format(v, cur);
        var refund = rc.Type == "refund";
        var head = new List<string> { locationName };
        head.Add($"{l.ReceiptNumber} {(rc.Number > 0 ? rc.Number.ToString(CultureInfo.InvariantCulture) : "—")}");
        if (!string.IsNullOrEmpty(rc.OrderNumber)) head.Add($"{l.Order} #{rc.OrderNumber}");
        if (dateText is { Length: > 0 }) head.Add($"{l.Date}: {dateText}");
        var items = rc.Items.Select(i => new PaperItem(i.Name + (string.IsNullOrWhiteSpace(i.Options) ? "" : " (" + i.Options + ")"),
            M(Math.Abs(i.LineTotal)), Math.Abs(i.Qty))).ToList();
        var totals = new List<PaperTotal>();
        if (!refund)
        {
            if (Math.Abs(rc.Subtotal) > 0.004 && Math.Abs(rc.Subtotal - rc.Total) > 0.004) totals.Add(new(l.Subtotal, M(rc.Subtotal)));
            if (rc.Discount > 0.004) totals.Add(new(l.Discount, "−" + M(rc.Discount)));
            if (rc.ServiceFee > 0.004) totals.Add(new(l.ServiceFee, M(rc.ServiceFee)));
            if (rc.Tip > 0.004) totals.Add(new(l.Tip, M(rc.Tip)));
            if (rc.PaperRounding is { } rnd && Math.Abs(rnd) > 0.004) totals.Add(new(l.Rounding, (rnd < 0 ? "−" : "+") + M(Math.Abs(rnd))));
            if (rc.PaperDonation is { } don && don > 0.004) totals.Add(new(l.Donation, M(don)));
        }
        totals.Add(new(refund ? l.RefundTotal : l.Total, M(Math.Abs(rc.Total)), Large: bigTotal, Bold: true));
        foreach (var p in rc.Payments)
            totals.Add(new(p.Method switch { "cash" => l.PaymentCash, "card" => l.PaymentCard, _ => l.PaymentOther }
                + (p.Last4 is { Length: > 0 } l4 ? " ••" + l4 : ""), M(Math.Abs(p.Amount))));
        var paid = rc.Payments.Sum(p => Math.Abs(p.Amount));
        if (!refund && paid - Math.Abs(rc.Total) > 0.004) totals.Add(new(l.Change, M(paid - Math.Abs(rc.Total))));
        var tail = new List<string>();
        if (refund && !string.IsNullOrWhiteSpace(rc.Reason)) tail.Add($"{l.Reason}: {rc.Reason}");
        tail.AddRange(lines);
        if (claimQr is not null) tail.Add(claimQr.Caption);
        var paper = new PaperInput
        {
            Title = (refund ? l.Refund : l.Title) + "\n" + l.NotFiscal,
            Subtitle = string.Join("\n", head.Where(s => !string.IsNullOrWhiteSpace(s))),
            Items = items,
            Totals = totals,
            Qr = claimQr?.Url,
            Footer = tail.Count > 0 ? string.Join("\n", tail) : null,
        }.Build(doc);
        var printed = paper.Lines.ToList();
        if (footer is { Length: > 0 }) printed.Add(new PrintLine { Type = "qr", Code = footer, Align = "center" });
        return new PrintDocument(printed, width);
    }
}
