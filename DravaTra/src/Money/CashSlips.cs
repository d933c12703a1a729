/*
 * Builds the printed slips of a cash shift and names their document kinds. TypeOf reads a
 * movement's free-form wire type and feeds both MovementPrintDoc and the type row of Movement.
 * Both builders collect PaperItem rows and PaperTotal lines, wrap them in a PaperInput with the
 * location name as subtitle, and call Build with the optional printer. CashReport reads the
 * report's Blind flag to put the Hidden label in place of amounts that would reveal the expected
 * cash.
 */
using Garvora.Orders.Bill;
using Garvora.Sync;
using DravaTra.Money.Paper;

namespace DravaTra.Money;

/// <summary>Printed slips of the cash shift: the X/Z report and a cash movement, with their document kinds.</summary>
public static class CashSlips
{
    /// <summary>Document kind of a report slip.</summary>
    public static string ReportPrintDoc(bool z) => z ? "money.z-report" : "money.x-report";

    /// <summary>Document kind of a movement slip by its wire type.</summary>
    public static string MovementPrintDoc(string wireType) => TypeOf(wireType) switch
    {
        CashMovementType.PayOut => "money.cash-out",
        CashMovementType.Drop => "money.cash-drop",
        _ => "money.cash-in",
    };

    /// <summary>A fresh print operation id, so a repeated print is never folded into an earlier job.</summary>
    public static string NewOpId() => "slip-" + Guid.NewGuid().ToString("N");

    /// <summary>The movement type a wire name stands for ("payIn", "pay_out", "drop", ...).</summary>
    public static CashMovementType TypeOf(string? wire)
    {
        // Matching is by substring after lowercasing, and "drop" is tested before "out". So
        // "pay_out" gives PayOut and "payIn" gives PayIn, while null, empty or unknown text all
        // fall to PayIn.
        var w = (wire ?? "").ToLowerInvariant();
        return w.Contains("drop") ? CashMovementType.Drop : w.Contains("out") ? CashMovementType.PayOut : CashMovementType.PayIn;
    }

    public static PrintDocument Movement(string locationName, CashMovement mv, MovementSlipLabels l, string currency,
        string cashier, string dateText, PrintDocApplied? printer = null)
    {
        // The resolved type keys the TypeNames lookup, and with no label for it the raw wire text
        // is printed.
        var type = TypeOf(mv.Type);
        var items = new List<PaperItem>
        {
            new(l.Type, l.TypeNames.GetValueOrDefault(type, mv.Type)),
            new(l.Date, dateText),
            new(l.Cashier, cashier),
        };
        // Optional rows appear only for non-empty values. A category without a label prints its
        // raw key.
        if (mv.Category is { Length: > 0 } cat) items.Add(new(l.Category, l.CategoryNames.GetValueOrDefault(cat, cat)));
        if (mv.Counterparty is { Length: > 0 } party) items.Add(new(l.Counterparty, party));
        // A bank deposit's number prints under DepositDoc, and any other number under the generic
        // DocNumber label.
        if (mv.DocNumber is { Length: > 0 } docNo)
            items.Add(new(mv.Category == CashMovementCategories.BankDeposit ? l.DepositDoc : l.DocNumber, docNo));
        // The reason is trimmed and goes in as a single text row with the Comment label in front.
        if (!string.IsNullOrWhiteSpace(mv.Reason)) items.Add(new(l.Comment + ": " + mv.Reason!.Trim()));
        return new PaperInput
        {
            Title = l.Title,
            Subtitle = locationName,
            Items = items,
            Totals = [new PaperTotal(l.Amount, BillMoney.Format(mv.Amount, currency), Large: true, Bold: true)],
            Footer = $"{l.SignGave} ________\n{l.SignGot} ________",
        }.Build(printer);
    }

    public static PrintDocument CashReport(string locationName, bool z, CashReport r, CashReportPrintLabels l,
        string currency, Func<string, string> time, PrintDocApplied? printer = null)
    {
        string M(double v) => BillMoney.Format(v, currency);
        // On a blind report this returns the Hidden label instead of the amount. It is used for
        // cash sales, gross sales and expected cash, the same figures CashShiftMath.SeenBy zeroes.
        string Hide(double v) => r.Blind ? l.Hidden : M(v);
        var items = new List<PaperItem>
        {
            new(l.Cashier, r.Cashier.Name ?? r.Cashier.Sub),
            new(l.OpenedAt, time(r.OpenedAt)),
        };
        if (r.ClosedAt is { } closed) items.Add(new(l.ClosedAt, time(closed)));
        var totals = new List<PaperTotal>
        {
            new(l.OpeningFloat, M(r.OpeningFloat)),
            new($"{l.SalesCash} ({r.Cash.Count})", Hide(r.Cash.Total)),
            new($"{l.SalesCard} ({r.Card.Count})", M(r.Card.Total)),
        };
        if (r.Other.Count > 0) totals.Add(new($"{l.SalesOther} ({r.Other.Count})", M(r.Other.Total)));
        if (r.CashRounding.Count > 0) totals.Add(new(l.CashRounding, M(r.CashRounding.Sum(e => e.Total))));
        if (r.Donations.Count > 0) totals.Add(new(l.Donations, M(r.Donations.Sum(e => e.Total))));
        totals.Add(new($"{l.GrossSales} ({r.OrdersCount})", Hide(r.GrossSales), Bold: true));
        if (r.Tips is { Total: > 0 } tips) totals.Add(new($"{l.Tips} ({tips.Count})", M(tips.Total)));
        // NetSales is non-null exactly when Tax is, so the tax and net lines print together or not
        // at all. Net is hidden on a blind report because it would give gross sales away.
        if (r.Tax is { } tax && CashShiftMath.NetSales(r) is { } net)
        {
            totals.Add(new($"{l.AddOnTax} ({tax.Count})", M(tax.Total)));
            totals.Add(new(l.NetSales, r.Blind ? l.Hidden : M(net), Bold: true));
        }
        if (r.Companion is { Total: > 0 } comp) totals.Add(new($"{l.CompanionFees} ({comp.Count})", M(comp.Total)));
        if (r.ServiceCharge is { Total: > 0 } svc) totals.Add(new($"{l.ServiceCharge} ({svc.Count})", M(svc.Total)));
        if (r.PayIn > 0) totals.Add(new(l.PayIn, M(r.PayIn)));
        // Pay-outs and drops reduce the drawer, so they print with a leading minus sign.
        if (r.PayOut > 0) totals.Add(new(l.PayOut, "−" + M(r.PayOut)));
        if (r.Drops > 0) totals.Add(new(l.Drops, "−" + M(r.Drops)));
        totals.Add(new(l.ExpectedCash, Hide(r.ExpectedCash), Bold: true));
        if (r.CountedCash is { } counted)
        {
            totals.Add(new(l.CountedCash, M(counted)));
            // Counted cash prints even on a blind report, but the difference is left out there.
            // Within half a cent it shows ExactMatch; otherwise −3.2 prints Shortage with 3.20.
            if (!r.Blind && r.Discrepancy is { } diff)
                totals.Add(Math.Abs(diff) < 0.005 ? new(l.ExactMatch, "")
                    : new(diff < 0 ? l.Shortage : l.Overage, M(Math.Abs(diff)), Bold: true));
        }
        return new PaperInput
        {
            Title = z ? l.ZTitle : l.XTitle,
            Subtitle = locationName,
            Items = items,
            Totals = totals,
        }.Build(printer);
    }
}
