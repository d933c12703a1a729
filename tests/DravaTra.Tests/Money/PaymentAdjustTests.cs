/*
 * Covers moving an already paid amount between payment methods. Settings and the order are parsed
 * from JSON, Evaluate turns facts and a draft into a verdict with refusal, PIN and fiscal mode,
 * and the fiscal helper builds a return-and-sale document pair for a register. RunAsync drives the
 * steps through injected ports, and a saved debt lets an interrupted run resume without repeating
 * finished steps.
 */
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.PaymentAdjust;

namespace DravaTra.Tests.Money;

public sealed class PaymentAdjustTests
{
    /// <summary>
    /// Enabled with a seven-day window, read through Normalize.
    /// </summary>
    private static readonly PosPaymentAdjustSettings On = PosPaymentAdjust.Normalize(JsonNode.Parse("""{"enabled":true,"windowDays":7}"""));

    /// <summary>
    /// Card 30 minus the earlier adjustment of 10 to cash leaves a card portion of 20; the order's
    /// shift matches current shift sh1, and the last argument cuts an ISO timestamp to its date.
    /// </summary>
    private static AdjustOrder Order() => PosPaymentAdjust.OrderOf(JsonObject.Parse("""
        {"orderId":"o1","totalAmount":50,"shiftId":"sh1","paidAt":"2099-01-01T10:00:00Z",
         "payments":[{"method":"card","amount":30},{"method":"cash","amount":20}],
         "paymentAdjustments":[{"opId":"a0","fromMethod":"card","toMethod":"cash","amount":10}]}
        """)!.AsObject(), "sh1", iso => iso[..10]);

    /// <summary>
    /// Moves from card to cash with reason wrong_method; marked is true unless a test clears it.
    /// </summary>
    private static PosPaymentAdjustDraft Draft(double amount, bool marked = true, AdjustApprover? approver = null) =>
        new("card", "cash", amount, false, "wrong_method", marked, approver);

    [Fact]
    public void Verdict_moves_what_is_left_and_asks_a_pin_without_the_right()
    {
        var order = Order();
        Assert.Equal(20, order.CardPortion);
        Assert.True(order.ShiftOpen);
        var facts = new PosPaymentAdjustFacts(order, On, "GE", new AdjustOperator(false, "u1"), null);
        // 25 exceeds the remaining card portion of 20.
        Assert.Equal("adjust.amount", PosPaymentAdjust.Evaluate(facts, Draft(25)).Refusal);
        // An unmarked card-to-cash draft is refused.
        Assert.Equal("adjust.manual_card_to_cash", PosPaymentAdjust.Evaluate(facts, Draft(5, marked: false)).Refusal);
        // The operator lacks the right, so a valid draft waits for a PIN; for GE no fiscal step is
        // planned.
        var needsPin = PosPaymentAdjust.Evaluate(facts, Draft(5));
        Assert.True(needsPin is { NeedsPin: true, Ok: false, FiscalMode: "none" });
        var ok = PosPaymentAdjust.Evaluate(facts, Draft(5, approver: new AdjustApprover("m1", true)));
        Assert.True(ok.Ok);
        // Tenders after the move: card 30 − 10 − 5 = 15 and cash 20 + 10 + 5 = 35.
        Assert.Equal([("card", 15d), ("cash", 35d)], ok.TendersAfter.Select(t => (t.Method, t.Amount)));
        // Limiting the feature to RU refuses a GE location.
        Assert.Equal("feature.country", PosPaymentAdjust.Evaluate(facts with { Settings = On with { Countries = ["RU"] } }, Draft(5)).Refusal);
    }

    [Fact]
    public void Russian_adjust_needs_a_register_that_corrects_and_a_matching_pair()
    {
        // A register with an open shift, correction item support and the device info yields a
        // reachable probe with subject sign and no note.
        var probe = PosPaymentAdjustFiscal.KktOf(JsonNode.Parse("""{"shift":{"state":"open"},"capabilities":{"correctionItems":true}}"""),
            null, JsonNode.Parse("""{"ffdVersion":"1.2"}"""));
        Assert.True(probe is { Reachable: true, SubjectSign: true, Note: null });
        var facts = new PosPaymentAdjustFacts(Order(), On, "RU", new AdjustOperator(true, "u1"), probe);
        // In RU with the right and a working register the plan is a correction pair; without a
        // probe the move is refused as if the register shift were closed.
        Assert.Equal("correctionPair", PosPaymentAdjust.Evaluate(facts, Draft(5)).FiscalMode);
        Assert.Equal("adjust.kkt_shift_closed", PosPaymentAdjust.Evaluate(facts with { Probe = null }, Draft(5)).Refusal);
        var receipt = new Receipt { Id = "r1", Number = 7, Total = 50, Items = [new ReceiptItem(0, "Soup", 1, 50, 50)] };
        // Each tender list must sum to the receipt total 50; a single 30 does not, so the pair is
        // a mismatch.
        Assert.Equal("mismatch", PosPaymentAdjustFiscal.BuildPair("op", receipt, [new("card", 30)], [new("cash", 30)], "2024-05-10", "Service", true).Failure);
        var pair = PosPaymentAdjustFiscal.BuildPair("op", receipt, [new("card", 30), new("cash", 20)], [new("card", 25), new("cash", 25)], "2024-05-10", "Service", true);
        Assert.True(pair.Ok);
        // The pair is a return of the old tenders followed by a sale with the new ones.
        Assert.Equal(["sell_return", "sell"], pair.Docs.Select(d => d["operation"]!.ToString()));
    }

    [Fact]
    public async Task Run_resumes_after_the_second_correction_without_printing_twice()
    {
        var receipt = new Receipt { Id = "r1", Total = 50, Items = [new ReceiptItem(0, "Soup", 1, 50, 50)] };
        var pair = PosPaymentAdjustFiscal.BuildPair("op", receipt, [new("card", 50)], [new("cash", 50)], "2024-05-10", "Service", false);
        var verdict = new AdjustVerdict("card", "cash", 50, "other");
        var attempt = new PaymentAdjustAttempt("op", "o1", verdict, " typo ", "original", true, pair);
        var printed = new List<string>();
        var refuseSecond = true;
        var signals = 0;
        // Ports: the first returns an empty object, the second counts signals, the third prints
        // correction documents and refuses any id ending in -2 while refuseSecond is set.
        var ports = new PaymentAdjustPorts((_, _) => Task.FromResult<JsonObject?>(new JsonObject()),
            (_, _, _) => { signals++; return Task.FromResult(true); },
            (doc, _) =>
            {
                var id = doc["opId"]!.ToString();
                var refused = id.EndsWith("-2") && refuseSecond;
                if (!refused) printed.Add(id);
                return Task.FromResult(new AdjustCorrectionOutcome(!refused, null, refused ? "paper out" : null, true));
            }, null, null);
        // The first run prints op-1, fails on op-2 and stops at CorrectionDone.
        Assert.Equal(PaymentAdjustStage.CorrectionDone, await PosPaymentAdjustRun.RunAsync(attempt, ports, _ => { }, default));
        // The debt records how far the attempt got, so the resumed run skips op-1.
        var debt = new PaymentAdjustDebt { OpId = "op", OrderId = "o1", Verdict = verdict, Pair = pair }.With(attempt, DateTimeOffset.UtcNow, true);
        refuseSecond = false;
        Assert.Equal(PaymentAdjustStage.Done, await PosPaymentAdjustRun.RunAsync(debt.ToAttempt(), ports, _ => { }, default));
        // op-1 is printed once and op-2 only after the retry, and the signal port runs once across
        // both runs.
        Assert.Equal(["op-1", "op-2"], printed);
        Assert.Equal(1, signals);
        // The attempt stores its reason trimmed.
        Assert.Equal("typo", attempt.Reason);
    }
}
