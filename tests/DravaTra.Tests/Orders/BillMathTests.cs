/*
 * Unit tests for bill arithmetic: service charge, add-on tax and currency minor units, line
 * discount caps, packaging lines, cash tender parsing, foreign cash quotes, receipt languages and
 * the mapping of LAN print bridge answers.
 */
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using Garvora.Orders.Taking;
using System.Text.Json.Nodes;

namespace DravaTra.Tests.Orders;

public class BillMathTests
{
    [Fact]
    public void ReceiptTotals_ServiceChargeOnDiscountedBase_TaxOnTop()
    {
        // 1000 subtotal − 100 discount; 10 % service on 900; 20 % add-on tax on 900 + 90.
        var service = PayCalc.ServiceCharge(900, new OrderServiceFee(10, null));
        // Subtotal 1000 and discount 100 are passed along with the service of 90. The 20 % is
        // taken on 900 + 90 = 990, giving 198.
        var tax = AddOnTax.OfStamp(new OrderTaxStamp("VAT", 20, false), 1000, 100, service, "RUB");
        Assert.Equal(90, service);
        Assert.Equal(198, tax!.Amount);
    }

    [Fact]
    public void ServiceCharge_FixedAmount_NoneOnEmptyBase()
    {
        // A fixed fee of 50 ignores the size of the base, but a zero base gives 0, and so does a
        // null fee.
        Assert.Equal(50, PayCalc.ServiceCharge(300, new OrderServiceFee(null, 50)));
        Assert.Equal(0, PayCalc.ServiceCharge(0, new OrderServiceFee(null, 50)));
        Assert.Equal(0, PayCalc.ServiceCharge(300, null));
    }

    [Fact]
    public void AddOnTax_IncludedOrZeroAddsNothing_RoundsToCurrencyUnits()
    {
        // A tax already included in prices produces no add-on line (null), as does a missing
        // stamp.
        Assert.Null(AddOnTax.OfStamp(new OrderTaxStamp("VAT", 20, true), 100, 0, 0, "EUR"));
        Assert.Null(AddOnTax.OfStamp(null, 100, 0, 0, "EUR"));
        // 8.25 % of 1000 is 82.5. JPY has no minor units, so the amount comes out as the whole 83.
        Assert.Equal(83, AddOnTax.OfStamp(new OrderTaxStamp("tax", 8.25, false), 1000, 0, 0, "JPY")!.Amount);
    }

    [Fact]
    public void BillMoney_UsesCurrencyExponent()
    {
        // RUB has two decimals (12345), KWD has three (1.234) and JPY has none (500).
        Assert.Equal(12345, BillMoney.ToMinor(123.45, "RUB"));
        Assert.Equal(1.234, BillMoney.FromMinor(1234, "KWD"));
        Assert.Equal(500, BillMoney.ToMinor(500, "JPY"));
    }

    [Fact]
    public void TicketLine_PercentDiscountAndCapAtGross()
    {
        // 250 × 2 = 500 gross, and 10 % off leaves 450.
        var line = new TicketLine { ItemPrice = 250, Quantity = 2, LineDiscount = new JsonObject { ["type"] = "percent", ["value"] = 10 } };
        Assert.Equal(450, line.LineTotal);
        // With no "type", a value of 900 exceeds the 500 gross and the line total is capped at 0.
        Assert.Equal(0, (line with { LineDiscount = new JsonObject { ["value"] = 900 } }).LineTotal);
    }

    [Fact]
    public void PackagingLine_OnlyWhenCharged()
    {
        Assert.Equal(30, new FiscalPackagingLine("Packaging", null, 30).ReceiptItem()!.LineTotal);
        Assert.Null(new FiscalPackagingLine("Packaging", null, 0).ReceiptItem());
    }

    [Fact]
    public void CashTender_EmptyMeansExact_ShortIsNotEnough()
    {
        // An empty entry counts as exact cash: 450 given, no change.
        Assert.Equal(new CashTender.Result(450, 0, true), CashTender.Resolve("", 450));
        // A space inside "1 000" is accepted, giving change of 550 on 450.
        Assert.Equal(new CashTender.Result(1000, 550, true), CashTender.Resolve("1 000", 450));
        // A comma decimal is parsed as 400.50, which is below 450 and so not enough.
        Assert.False(CashTender.Resolve("400,50", 450).Enough);
        Assert.Null(CashTender.Parse("abc"));
        // The quick cash options offered for 450 are 500, 1000 and 5000.
        Assert.Equal([500d, 1000, 5000], CashTender.QuickOptions(450));
    }

    [Fact]
    public void ForeignCash_DueRoundsUp_QuoteGivesLocalChangeOrShortfall()
    {
        // 1000 / 89.95 is about 11.117, which rounds up to 11.12.
        Assert.Equal(11.12, ForeignCash.Due(1000, 89.95));
        // 20 × 90 = 1800 local, so change is 800.
        var covered = ForeignCash.Quote(1000, 90, 20);
        Assert.Equal((800d, 0d), (covered.Change, covered.ShortForeign));
        // Due is 1000 / 90 ≈ 11.111, rounded up to 11.12; minus 10 given, 1.12 is still short.
        Assert.Equal(1.12, ForeignCash.Quote(1000, 90, 10).ShortForeign);
        // A rate dated before the current day counts as stale.
        Assert.True(ForeignCash.RateStale("2026-01-01", "2026-01-02"));
        Assert.False(ForeignCash.RateStale("2026-01-02", "2026-01-02"));
    }

    [Fact]
    public void ReceiptLang_SecondLanguageOnlyWhenDifferent()
    {
        Assert.Null(ReceiptLang.Defaults("ru", "RU").Second);
        Assert.Equal(new ReceiptLang.Langs("en", "ru"), ReceiptLang.ForBill("ka", "en", "ru", "ru"));
        Assert.Equal("Итого / Total", ReceiptLang.DualBlock("Итого", "Total"));
    }

    [Fact]
    public void LanPrint_BridgeAnswersMapToOutcomes()
    {
        Assert.IsType<LanPrintOutcome.Printed>(LanPrintOutcome.FromHttp(200, ""));
        Assert.IsType<LanPrintOutcome.Queued>(LanPrintOutcome.FromHttp(202, "{\"status\":\"queued\"}"));
        Assert.IsType<LanPrintOutcome.NoPrinter>(LanPrintOutcome.FromHttp(404, "{\"error\":\"no_printer\"}"));
        Assert.Equal("http 500", Assert.IsType<LanPrintOutcome.Failed>(LanPrintOutcome.FromHttp(500, "oops")).Error);
    }
}
