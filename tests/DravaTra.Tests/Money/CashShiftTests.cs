/*
 * Covers the cash-shift helpers: movement categories, supplier payouts on a movement and its slip,
 * discrepancy math and amount parsing, the blind view of an X report and its paper, and the
 * shift-history query and cashier list. The shared Report is provisional, with 150 expected
 * against 148 counted. That gap of 2 is what the blind view must not reveal.
 */
using DravaTra.Money;
using Garvora.Core.Models;
using Garvora.Sync;

namespace DravaTra.Tests.Money;

public sealed class CashShiftTests
{
    private static readonly CashReport Report = new()
    {
        ShiftId = "sh1", Cashier = new StaffIdentity("u1", "Ann", "cashier"), OpenedAt = "2024-05-10T08:00:00Z",
        OpeningFloat = 100, Cash = new(3, 60), Card = new(2, 40), OrdersCount = 5, GrossSales = 100, PayOut = 10,
        ExpectedCash = 150, CountedCash = 148, Discrepancy = -2,
    };

    /// <summary>
    /// Labels are positional. The final "***" is the mask text that stands in for hidden figures on
    /// the printed report.
    /// </summary>
    private static readonly CashReportPrintLabels Labels = new("X", "Z", "Cashier", "Opened", "Closed", "Float", "Cash", "Card",
        "Other", "Gross", "Tips", "Tax", "Net", "Service", "Companion", "In", "Out", "Drops", "Expected", "Counted", "Exact",
        "Short", "Over", "***");

    [Fact]
    public void Supplier_payout_carries_counterparty_and_document_onto_the_movement()
    {
        Assert.True(CashMovementCategories.HasCounterparty(CashMovementType.PayOut, "supplier_payment"));
        Assert.Equal(MovementDocKind.Deposit, CashMovementCategories.DocKind(CashMovementType.Drop, "bank_deposit"));
        Assert.True(CashMovementCategories.NeedsComment("other"));
        // The counterparty name is padded with spaces on purpose; the movement receives it
        // trimmed.
        var payout = new SupplierPayout(" Milk Co ", "INV-7", "supplier_payment", "sup1");
        // ForType returns null for a pay-in, so these supplier details attach only to pay-outs.
        Assert.Null(payout.ForType(CashMovementType.PayIn));
        var mv = payout.ForType(CashMovementType.PayOut)!.ApplyTo(new CashMovement { Id = "mv1", Type = "payOut", Amount = 30 });
        Assert.Equal(("Milk Co", "INV-7", "sup1"), (mv.Counterparty, mv.DocNumber, mv.SupplierId));
        var slip = CashSlips.Movement("Cafe", mv, new MovementSlipLabels("Slip", "Type", "Category", "Party", "Doc", "Deposit",
            "Amount", "Comment", "Cashier", "Date", "Gave", "Got", new Dictionary<CashMovementType, string> { [CashMovementType.PayOut] = "Pay-out" },
            new Dictionary<string, string> { ["supplier_payment"] = "Supplier" }), "EUR", "Ann", "10.05.2024");
        Assert.Contains(slip.Lines, l => l.Left == "Party" && l.Right == "Milk Co");
        Assert.Equal("money.cash-out", CashSlips.MovementPrintDoc(mv.Type));
    }

    [Fact]
    public void Close_counts_discrepancy_and_blind_view_hides_expected_cash()
    {
        // 147.5 counted against 150 expected is a shortage of 2.5. A difference of 0.004 counts as
        // exact, with zero discrepancy.
        Assert.Equal((DiscrepancyKind.Shortage, 2.5), CashShiftMath.Discrepancy(147.5, 150));
        Assert.Equal((DiscrepancyKind.Exact, 0d), CashShiftMath.Discrepancy(150.004, 150));
        // A comma decimal separator and surrounding spaces are accepted. A zero movement amount
        // parses to null.
        Assert.Equal(12.5, CashShiftMath.ParseCountedCash(" 12,5 "));
        Assert.Null(CashShiftMath.ParseMovementAmount("0"));
        // A provisional report at a blind location, seen by a non-manager, comes back as a copy
        // with expected cash, gross sales and cash total set to 0. A manager gets the very same
        // instance back.
        var seen = CashShiftMath.SeenBy(Report, provisional: true, locationBlind: true, manager: false);
        Assert.True(seen.Blind);
        Assert.Equal((0d, 0d, 0d), (seen.ExpectedCash, seen.GrossSales, seen.Cash.Total));
        Assert.Same(Report, CashShiftMath.SeenBy(Report, provisional: true, locationBlind: true, manager: true));
        // Printed from the blind copy, the paper masks the expected cash and has no shortage line,
        // so the discrepancy stays hidden.
        var paper = CashSlips.CashReport("Cafe", false, seen, Labels, "EUR", s => s);
        Assert.Contains(paper.Lines, l => l.Left == "Expected" && l.Right == "***");
        Assert.DoesNotContain(paper.Lines, l => l.Left == "Short");
    }

    [Fact]
    public void History_filter_asks_the_right_dates_and_keeps_the_chosen_cashier()
    {
        // From the Wednesday given, LastWeek asks for the Monday-to-Sunday week before it. The
        // cashier id "u 1" is URL-encoded as "u%201".
        var wednesday = new DateOnly(2024, 5, 15);
        Assert.Equal("from=2024-05-06&to=2024-05-12&cashier=u%201",
            ShiftHistoryFilters.Query(new ShiftHistoryFilter(ShiftHistoryPeriod.LastWeek, "u 1"), wednesday));
        // A default filter sends only a limit of 30.
        Assert.Equal("limit=30", ShiftHistoryFilters.Query(new ShiftHistoryFilter(), wednesday));
        var chosen = new StaffIdentity("u9", "Zed", null);
        // The chosen cashier does not appear in the records, so it is added after the cashiers
        // found there.
        var list = ShiftHistoryFilters.Cashiers([], [new CashShiftRecord { Cashier = new StaffIdentity("u1", "Ann", null) }], chosen);
        Assert.Equal(["Ann", "Zed"], list.Select(c => c.Name));
    }
}
