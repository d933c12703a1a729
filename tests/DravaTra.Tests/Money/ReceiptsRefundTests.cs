/*
 * Tests receipt history paging and filtering, refund forms and state, network returns across
 * locations and receipt copy printing. Helpers build sales whose totals and single payment come
 * from their items, and refunds that point to a sale with a negative total.
 */
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using Garvora.Orders.Bill;

namespace DravaTra.Tests.Money;

public sealed class ReceiptsRefundTests
{
    /// <summary>
    /// A card payment gets last four digits 4242 so the history filter can find it.
    /// </summary>
    private static Receipt Sale(string id, int n, string day, string pay, params ReceiptItem[] items) => new()
    {
        Id = id, Number = n, IssuedAt = day + "T10:00:00Z", Currency = "EUR", Items = items,
        Total = items.Sum(i => i.LineTotal), Payments = [new ReceiptPayment(pay, items.Sum(i => i.LineTotal), pay == "card" ? "4242" : null)],
    };

    private static ReceiptItem I(int idx, string name, double qty, double unit, double total) => new(idx, name, qty, unit, total);

    private static readonly Receipt S1 = Sale("s1", 1, "2024-05-10", "card", I(0, "Soup", 2, 5, 10), I(1, "Tea", 1, 3, 3));

    private static Receipt Refund(string id, Receipt sale, params ReceiptItem[] items) => new()
    {
        Id = id, Type = "refund", OriginalReceiptId = sale.Id, IssuedAt = "2024-05-11T12:00:00Z", Items = items, Total = -items.Sum(i => i.LineTotal),
    };

    [Fact]
    public void History_pages_filter_and_open_a_refund_context()
    {
        var r1 = Refund("r1", S1, I(0, "Soup", 1, 5, 5));
        var history = new ReceiptsHistory([S1, Sale("s2", 2, "2024-05-11", "cash", I(0, "Tea", 1, 3, 3)), r1,
            Sale("s3", 3, "2024-05-12", "cash", I(0, "Pie", 1, 4, 4))]);
        // Pages of two, newest first: s3, then r1, which is later on the same day than s2.
        var pager = new ReceiptsPager(history, 2);
        pager.Reset(new ReceiptFilter());
        Assert.Equal(["s3", "r1"], pager.Window.Select(w => w.Receipt.Id));
        Assert.True(pager.HasMore);
        // The window holds receipts without their items.
        Assert.Empty(pager.Window[0].Receipt.Items);
        pager.LoadMore();
        // After LoadMore s1 shows as partly refunded because r1 returned one soup.
        Assert.Equal(RefundState.Partial, pager.Window.Single(w => w.Receipt.Id == "s1").Refund);
        pager.Reset(new ReceiptFilter { Last4 = "4242" });
        Assert.Equal("s1", Assert.Single(pager.Window).Receipt.Id);
        // Pay modes are expected in this order: cash, then card.
        Assert.Equal(["cash", "card"], history.PayModes(""));
        // Remaining after r1: soup 2 − 1 = 1, tea 1.
        Assert.Equal(new Dictionary<int, double> { [0] = 1, [1] = 1 }, history.RefundContext("s1")!.Remaining);
    }

    [Fact]
    public void Refund_form_holds_quantities_to_what_is_left()
    {
        var basis = new[] { S1, Refund("r1", S1, I(0, "Soup", 1, 5, 5)) };
        var over = RefundForm.Of(S1, basis, new Dictionary<int, string> { [0] = "2" }, null);
        Assert.Equal(0, over.ExceededLine);
        Assert.False(over.CanConfirm(false));
        // 1,0 parses as 1; taking all that is left makes the refund full, 5 + 3 = 8, with restock
        // off as passed.
        var rest = RefundForm.Of(S1, basis, new Dictionary<int, string> { [0] = "1", [1] = "1,0" }, false);
        Assert.True(rest.Full);
        Assert.Equal(8, rest.Total);
        Assert.False(rest.Restock);
        Assert.True(rest.CanConfirm(false));
        Assert.False(rest.CanConfirm(true));
    }

    [Fact]
    public void Refund_state_and_totals_follow_the_refunds()
    {
        Assert.Equal(RefundState.None, ReceiptsMath.RefundStateOf(S1, [S1]));
        // A full refund returns the receipt total 14.5; half a soup returns 0.5 × 5 = 2.5.
        Assert.Equal(14.5, ReceiptsMath.RefundTotal(S1 with { Total = 14.5 }, new Dictionary<int, double>(), true, false));
        Assert.Equal(2.5, ReceiptsMath.RefundTotal(S1, new Dictionary<int, double> { [0] = 0.5 }, false, false));
        var all = new[] { S1, Refund("r1", S1, I(0, "Soup", 2, 5, 10), I(1, "Tea", 1, 3, 3)) };
        Assert.Equal(RefundState.Complete, ReceiptsMath.RefundStateOf(S1, all));
        // A refund of every item leaves nothing to return, and 10 + 3 = 13 counts as refunded.
        Assert.False(PosNetworkReturn.HasRemaining(new NetworkMatch("loc2", S1, all[1..])));
        Assert.Equal(13, new NetworkMatch("loc2", S1, all[1..]).Refunded);
    }

    [Fact]
    public void Network_return_searches_other_locations_by_name()
    {
        // The current location l3 is left out, the duplicate l2 appears once, and the rest sort by
        // name.
        var found = PosNetworkReturn.SearchLocations([("l1", "Zeta"), ("l2", "Alpha"), ("l3", "Mid"), ("l2", "Alpha")], "l3");
        Assert.Equal(["l2", "l1"], found.Select(l => l.Id));
    }

    [Fact]
    public void Receipt_copy_prints_lines_rounding_donation_and_change()
    {
        // Cash 20 against a total of 13 should print change of 7, and the rounding is printed with
        // a minus sign.
        var rc = S1 with
        {
            Total = 13, PaperRounding = -0.02, PaperDonation = 0.5,
            Payments = [new ReceiptPayment("cash", 20)],
        };
        var labels = new ReceiptCopyLabels("COPY", "No", "Order", "Date", "Subtotal", "Service", "Tip", "Discount", "Total",
            "Refund total", "Refund", "Reason", "Payment", "Cash", "Card", "Other", "Change", "Not fiscal");
        var doc = ReceiptCopy.Build(rc, "Cafe", labels, "EUR", "10.05.2024 10:00", 42, new PayQrLine("https://c", "Get points"),
            ["Thanks"], true, "CODE-1", PrintDocApplied.None("pos.receipt"));
        var cols = doc.Lines.Where(l => l.Type == "cols").ToDictionary(l => l.Left!, l => l.Right);
        Assert.Equal(BillMoney.Format(7, "EUR"), cols["Change"]);
        Assert.Equal("−" + BillMoney.Format(0.02, "EUR"), cols["Rounding"]);
        // The code is printed as a QR line, and the document width follows the passed 42.
        Assert.Contains(doc.Lines, l => l.Type == "qr" && l.Code == "CODE-1");
        Assert.Equal(42, doc.Width);
        Assert.Equal("pos.refund", ReceiptCopy.KindOf(Refund("r", S1)));
    }
}
