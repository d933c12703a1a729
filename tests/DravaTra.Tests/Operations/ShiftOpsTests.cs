/*
 * Covers the shift operations against a local cloud API server, with one staff API client aimed at
 * it. The day summary comes from a source whose live fetch always throws, so it falls back to
 * stored receipts and adds a receipt still waiting in the command journal. Cash counting and the
 * close checklist are checked as pure functions. The shift tasks and time clock flows read and
 * write through the money API, so their requests can be checked in the server's call log.
 */
using System.Text.Json.Nodes;
using DravaTra.DaySummary;
using DravaTra.Money;
using DravaTra.ShiftClose;
using DravaTra.ShiftTasks;
using DravaTra.Stubs.CloudApi;
using DravaTra.TimeClock;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Sync;

namespace DravaTra.Tests.Operations;

/// <summary>The shift's operations: "Today", the close checklist and cash count, shift tasks and the time clock.</summary>
public sealed class ShiftOpsTests : IAsyncLifetime
{
    private CloudApiServer _cloud = null!;
    private StaffApi _api = null!;

    /// <summary>
    /// xUnit creates a class instance per test and runs this first, so every test gets a fresh
    /// server and client.
    /// </summary>
    public async Task InitializeAsync()
    {
        _cloud = await CloudApiServer.StartAsync();
        _api = new StaffApi(new HttpClient(), _ => Task.FromResult(_cloud.ApiBase), _ => Task.FromResult("id-token"));
    }

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    /// <summary>
    /// Builds a receipt whose cashier display name is the upper-cased sub.
    /// </summary>
    private static Receipt Sale(string id, string at, double total, string cashier, double tip = 0, params ReceiptItem[] items) =>
        new() { Id = id, IssuedAt = at, Total = total, Tip = tip, Cashier = new StaffIdentity(cashier, cashier.ToUpperInvariant(), null), Items = items };

    [Fact]
    public async Task Today_counts_the_venue_day_by_hour_staff_and_scope_and_adds_receipts_still_in_the_journal()
    {
        // Each coffee line has quantity 2 and total 6. The haircut is a service line credited to
        // u2, not to the receipt's cashier.
        var coffee = new ReceiptItem(0, "Coffee", 2, 3, 6) { ItemId = "c" };
        var cut = new ReceiptItem(1, "Haircut", 1, 30, 30) { Kind = "service", Staff = new StaffIdentity("u2", "Vera", null) };
        IReadOnlyList<Receipt> receipts =
        [
            Sale("r1", "2030-05-04T06:10:00Z", 11, "u1", 1, coffee),          // 09:10 in Moscow
            Sale("r2", "2030-05-04T06:40:00Z", 40, "u1", 0, coffee, cut),
            Sale("r3", "2030-05-04T09:05:00Z", 20, "u2"),
            Sale("r4", "2030-05-04T09:30:00Z", 99, "u2") with { Void = "2030-05-04T09:31:00Z" },
            Sale("r5", "2030-05-03T20:00:00Z", 50, "u1"),                      // 23:00 the day before
            Sale("f1", "2030-05-04T10:00:00Z", -6, "u1") with { Type = "refund" },
        ];
        // Pending receipt p1, total 5, sits in the journal under the receipts route and is not in
        // the stored list.
        var journal = new CommandRecord { OperationId = "op", Type = "record", Route = "rpc:receipts",
            PayloadJson = """{"receipt":{"id":"p1","issuedAt":"2030-05-04T10:30:00Z","total":5,"locationId":"L1","cashier":{"sub":"u1"}}}""" };
        // The live fetch throws a network error that the filter treats as offline, so the stored
        // list is used and the load is marked stale.
        var source = new DaySummarySource((_, _) => throw new HttpRequestException("down"), (_, _) => Task.FromResult<IReadOnlyList<Receipt>?>(receipts),
            () => true, e => e is HttpRequestException, () => DateTimeOffset.Parse("2030-05-04T12:00:00Z"),
            (l, _) => Task.FromResult(DaySummaryPending.FromJournal([journal], l)));
        var load = await source.LoadAsync("L1");
        // Six stored receipts plus the one from the journal give seven.
        Assert.Equal((false, true, 7), (load.Failed, load.Stale, load.Receipts!.Count));

        var all = DaySummaryCalc.Compute(new DaySummaryInput(load.Receipts, "Europe/Moscow", load.At, DaySummaryScope.Location, "u1", null, 5));
        // Sales are r1, r2, r3 and p1: 11 + 40 + 20 + 5 = 76, less r1's tip of 1, gives 75. r4 is
        // voided and r5 falls on the previous local day. Net is 75 - 6 = 69.
        Assert.Equal((4, 75d, 1, 6d, 69d, 1d), (all.Sales.Count, all.Sales.Total, all.Refunds.Count, all.Refunds.Total, all.Net, all.Tips));
        // The average check is 75 / 4 = 18.75, and the one pending receipt is the journal's p1.
        Assert.Equal((18.75, 9, 1), (all.AvgCheck, all.PeakHour, all.Pending));
        // With local time three hours ahead of UTC, the counted receipts fall in local hours 9 to
        // 13.
        Assert.Equal([9, 10, 11, 12, 13], all.Hours.Select(h => h.Hour));
        // Coffee appears on r1 and r2, each with quantity 2 and total 6, giving 4 and 12.
        Assert.Equal(("Coffee", 4d, 12d), (all.Top[0].Name, all.Top[0].Qty, all.Top[0].Total));
        // u1's till is r1 without its tip (10), r2 without the haircut credited to u2 (10), and p1
        // (5): 25 in all.
        Assert.Equal([("u2", 30d, 0d, 20d), ("u1", 0d, 0d, 25d)], all.Staff.Select(s => (s.Sub, s.Services, s.Goods, s.Till)));

        var mine = DaySummaryCalc.Compute(new DaySummaryInput(load.Receipts, "Europe/Moscow", load.At, DaySummaryScope.Mine, "u2", null, 5));
        Assert.Equal((2, 60d), (mine.Sales.Count, mine.Sales.Total)); // her own till and the service she did on another's receipt
        // With only the third access flag set, a Location request is narrowed to Mine and money is
        // hidden.
        Assert.Equal(DaySummaryScope.Mine, DaySummaryCalc.EffectiveScope(DaySummaryScope.Location, DaySummaryCalc.Access(false, false, true)));
        Assert.True(DaySummaryCalc.Access(false, false, true).HideMoney);

        // The printed summary shows the 75 sales total with two decimals and a no-break space
        // before the currency code.
        var paper = DaySummaryPaper.Build(all, new DaySummaryPaperData("money.day-summary", "4 May", "15:00", "RUB", "en", "Main", true, false, null, null), null);
        Assert.Contains(paper.Lines, l => l.Left?.StartsWith("Sales (4)") == true && l.Right == "75.00\u00A0RUB");
    }

    [Fact]
    public void Cash_is_counted_by_denomination_and_a_big_difference_is_confirmed_unless_blind()
    {
        var rub = CashCounting.DenominationsFor("rub")!;
        Assert.Equal([5, 2, 1], CashCounting.CoinsBesideBills(rub)); // the 10 is counted with the bills
        // The 1000 row is set from text, so the count is parsed: 3 x 1000 = 3000.
        var d = CashCounting.SetCount(CashCountDraft.Empty, 1000, "3");
        // Two single steps on the 50 row give 2 notes worth 100. The loose remainder is typed with
        // a comma, so the total is 3000 + 100 + 12.5 = 3112.5.
        d = CashCounting.Step(CashCounting.Step(d, 50, 1), 50, 1) with { Rest = "12,5" };
        Assert.Equal(("2", 100d), (d.CountOf(50), CashCounting.RowSum(50, d.CountOf(50))));
        Assert.Equal(3112.5, CashCounting.Sendable(d, "RUB")!.Total);
        // A fractional count is an error keyed by its denomination, and a draft with an error
        // cannot be sent.
        var bad = CashCounting.SetCount(d, 100, "1.5");
        Assert.Equal(["100"], CashCounting.Errors(bad).Keys);
        Assert.Null(CashCounting.Sendable(bad, "RUB"));
        // An unknown currency has no denomination table.
        Assert.Null(CashCounting.DenominationsFor("XYZ"));

        // With a threshold of 20, counting 950 against 1000 (a difference of 50) needs
        // confirmation, 990 (a difference of 10) does not, and a blind count does not ask.
        Assert.True(CloseChecklist.ConfirmDiff(950, 1000, 20, false));
        Assert.False(CloseChecklist.ConfirmDiff(990, 1000, 20, false));
        Assert.False(CloseChecklist.ConfirmDiff(950, 1000, 20, true));
        var items = CloseChecklist.Items(new CloseChecklistInput(2, 0, 5, 1, 1, 0));
        Assert.Equal([CloseChecklistKind.OpenBills, CloseChecklistKind.Fiscal, CloseChecklistKind.SyncFailed, CloseChecklistKind.SyncWaiting], items.Select(i => i.Kind));
        Assert.Equal("Open bills: 2", CloseChecklist.Label(items[0], CloseChecklistTexts.ForLocale("en")));
        // A fiscal shift reported as expired still counts as open, while an explicit shiftOpen
        // false does not.
        Assert.True(CloseChecklist.KktShiftOpen(JsonNode.Parse("""{"shift":{"state":"expired"}}""")));
        Assert.False(CloseChecklist.KktShiftOpen(JsonNode.Parse("""{"shiftOpen":false}""")));
    }

    [Fact]
    public async Task Shift_tasks_list_today_open_first_and_toggle_one_at_a_time()
    {
        // a is overdue from the day before, b is due today and high, c is due later, and d was
        // done today and carries tag t.
        _cloud.TaskBoard = JsonNode.Parse("""
            {"items":[{"id":"a","title":"Mop","dueDate":"2030-05-03"},{"id":"b","title":"Count stock","dueDate":"2030-05-04","isHigh":true},
                      {"id":"c","title":"Later","dueDate":"2030-05-09"},{"id":"d","title":"Done","isDone":true,"doneAt":"2030-05-04T07:00:00Z","tagIds":["t"]}],
             "tags":[{"id":"t","name":"bar"}]}
            """)!.AsObject();
        // The flow reads this captured local, so flipping it later makes the next load run
        // offline.
        var online = true;
        var flow = new PosShiftTasksFlow(new PosShiftTasksClient(MoneyApi.Of(_api)), () => online);
        await flow.LoadAsync("L1");
        var today = new DateOnly(2030, 5, 4);
        var list = PosShiftTasks.Today(flow.Ui.Board!, today, TimeZoneInfo.Utc);
        // Today's list leaves out c and puts the open tasks b and a before the done task d.
        Assert.Equal(["b", "a", "d"], list.Select(t => t.Id));
        Assert.Equal((2, true), (PosShiftTasks.OpenCount(flow.Ui.Board, today, TimeZoneInfo.Utc), PosShiftTasks.IsOverdue(list[1], today)));
        Assert.Equal(("bar", "07:00"), (PosShiftTasks.TagsOf(list[2], flow.Ui.Board!.Tags)[0].Name, PosShiftTasks.DoneTime(list[2], TimeZoneInfo.Utc)));

        // Toggling b marks it done, which leaves one open task.
        await flow.ToggleAsync(list[0]);
        Assert.Equal(1, PosShiftTasks.OpenCount(flow.Ui.Board, today, TimeZoneInfo.Utc));
        online = false;
        await flow.LoadAsync("L1");
        Assert.Equal((true, ShiftTasksFailure.Offline), (flow.Ui.Stale, flow.Ui.Failure));
        await flow.ToggleAsync(list[1]); // a stale board is read only
        // Exactly one toggle request reached the server, so the toggle on the stale board was not
        // sent.
        Assert.Equal(1, _cloud.Calls.Count(c => c.Call == "POST /tasks/toggle"));
    }

    [Fact]
    public async Task Time_clock_rows_by_bucket_asks_the_pin_on_the_hall_list_and_leaves_despite_open_checks_when_confirmed()
    {
        var now = DateTimeOffset.Parse("2030-05-04T12:00:00Z");
        // s1 is working, s2 began a break at 11:50, s3 started the previous evening, and s4 is
        // only planned from 14:00.
        _cloud.ClockShifts = JsonNode.Parse("""
            [{"id":"s1","sub":"u1","startedAt":"2030-05-04T08:00:00Z"},{"id":"s2","sub":"u2","startedAt":"2030-05-04T09:00:00Z","breakStartedAt":"2030-05-04T11:50:00Z"},
             {"id":"s3","sub":"u3","startedAt":"2030-05-03T18:00:00Z"},{"id":"s4","sub":"u4","plannedStart":"14:00","plannedEnd":"22:00"}]
            """)!.AsArray();
        // Two open checks make clocking out need confirmation.
        _cloud.OpenChecks = 2;
        ClockPerson[] people = [new("u1", "Ann", "waiter"), new("u2", "Bob", null), new("u3", "Cid", null), new("u4", "Dan", null)];
        var flow = new PosTimeClockFlow(new PosTimeClockClient(MoneyApi.Of(_api), _api.GetAsync), _ => Task.FromResult<IReadOnlyList<ClockPerson>>(people),
            () => true, () => TimeZoneInfo.Utc, () => PosTimeClock.PinRequired("waiter", null), () => now);
        await flow.OpenAsync(PosClockRoute.Hall);
        Assert.Equal([ClockBucket.Active, ClockBucket.Break, ClockBucket.Hall, ClockBucket.Planned], flow.Ui.Rows.Select(r => r.Bucket));
        Assert.Equal((PosClockRoute.Hall, PosClockRoute.Self, (PosClockRoute?)null),
            (PosTimeClock.Route(false, false, null, false), PosTimeClock.Route(false, true, "waiter", false), PosTimeClock.Route(true, false, null, true)));

        var ann = flow.Ui.Rows[0];
        // Tapping out for the waiter's row opens the PIN prompt instead of clocking out.
        await flow.TapAsync(ann, ClockAction.Out);
        Assert.Equal(ann, flow.Ui.PinFor);
        // A wrong PIN keeps the prompt on the same person.
        await flow.SubmitPinAsync("0000");
        Assert.Equal((new ClockError.WrongPin(), ann), (flow.Ui.Error, flow.Ui.PinFor));
        // The right PIN gets as far as the open-checks refusal, which carries the count of 2.
        await flow.SubmitPinAsync("1234");
        Assert.Equal(new ClockError.OpenChecks(2, true), flow.Ui.Error);
        await flow.ConfirmOutAsync(ann);
        Assert.Equal((new ClockDone("Ann", ClockAction.Out), "noted"), (flow.Ui.Done, flow.Ui.DoneReview));
        // The confirmed clock-out is posted with confirm set and the PIN in the body.
        Assert.Contains(_cloud.Calls, c => c.Call == "POST /staff/time-clock" && c.Body.Contains("\"confirm\":true") && c.Body.Contains("1234"));
    }
}
