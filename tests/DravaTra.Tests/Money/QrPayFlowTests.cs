/*
 * QrPayFlow.Of derives the state of a QR payment from an order, the ids of partial payments
 * already known when the QR screen opened, and a payment status. Only online partials absent from
 * that set count as paid through this screen.
 */
using DravaTra.Money;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Pay;

namespace DravaTra.Tests.Money;

public sealed class QrPayFlowTests
{
    /// <summary>
    /// The due fragment is spliced into the JSON, so an empty string leaves the order without an
    /// explicit amount due.
    /// </summary>
    private static OrderFile Order(string due) => GarvoraJson.Deserialize<OrderFile>($$$"""
        {"orderId":"o1","totalAmount":30,{{{due}}}"posPayment":{"partials":[
          {"id":"p1","method":"online","amountMinor":500},{"id":"p2","method":"online","amountMinor":1000},
          {"id":"c1","method":"cash","amountMinor":500}]}}
        """)!;

    [Fact]
    public void Only_online_parts_new_since_open_count_and_decide_the_phase()
    {
        var known = new HashSet<string> { "p1" };
        // With p1 known only p2 is new; the due is 3000 − (500 + 1000 + 500) = 1000, so the phase
        // is Partial.
        var partial = QrPayFlow.Of(Order(""), "EUR", known, "pending");
        Assert.Equal((1000L, 1000L, QrPayPhase.Partial, false),
            (partial.DueMinor, partial.OnlineSinceOpenMinor, partial.Phase, partial.ClosedElsewhere));
        // An explicit due of 0 with status paid is Covered.
        Assert.Equal(QrPayPhase.Covered, QrPayFlow.Of(Order("\"amountDueMinor\":0,"), "EUR", known, "paid").Phase);
        // Both online parts were known at open, so a paid status means the bill closed elsewhere
        // and the QR screen keeps waiting.
        var elsewhere = QrPayFlow.Of(Order(""), "EUR", new HashSet<string> { "p1", "p2" }, "paid");
        Assert.Equal((QrPayPhase.Waiting, true), (elsewhere.Phase, elsewhere.ClosedElsewhere));
    }
}
