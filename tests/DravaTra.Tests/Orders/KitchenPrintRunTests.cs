/*
 * Drives a kitchen print run step by step against the in-memory `_cloud` record and the local
 * print bridge. `Outcome` asks the run for its next step and passes each step's result back to the
 * matching `On…` method until it reaches `Done`. The `Io` class answers those steps with a
 * compare-and-set claim on `_cloud`, a read-back copy, and a real print post. A
 * `KitchenPrintLedger` reused across `Outcome` calls stands for one register's memory, so a later
 * run prints only what changed since its last batch. The last test plans copies and rotation from
 * a device's capability list.
 */
using System.Text.Json.Nodes;
using DravaTra.Stubs.Bridge;
using Garvora.Orders.Bill;
using Garvora.Orders.KitchenPaper;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Orders;

public sealed class KitchenPrintRunTests : IDisposable
{
    /// <summary>
    /// Jobs the bridge accepts collect in `PrinterQueue`, and setting `FailPrints` makes that many
    /// prints fail, as the failure test shows.
    /// </summary>
    private readonly BridgeStandIn _bridge = new("loc-1");
    // The order's kitchenPrints as the cloud keeps it; a claim is taken only while its station still counts "expect" batches.
    private readonly JsonObject _cloud = new();
    private static readonly KitchenPrintTarget Target = new("kitchen_printer", "kp-1", null);

    /// <summary>
    /// Answers each step kind from the test instance's own state, so every `Outcome` call in one
    /// test sees the same cloud record and bridge.
    /// </summary>
    private sealed class Io(KitchenPrintRunTests t) : IKitchenPrintIo
    {
        public Task<bool> SubmitAsync(KitchenPrintClaimOp op, CancellationToken ct)
        {
            var o = op.ToJson(true);
            // A missing station or counter counts as 0, so the first claim must expect 0. After
            // one batch `n` is 1, and any later claim still expecting 0 is refused without
            // writing.
            if ((t._cloud[op.Station]?["n"]?.GetValue<double>() ?? 0) != op.Expect) return Task.FromResult(false);
            // A won claim moves the counter to `Expect + 1` and stores the op id, claiming device
            // and lines. The nodes are cloned because a `JsonNode` can belong to only one parent.
            t._cloud[op.Station] = new JsonObject { ["n"] = op.Expect + 1, ["op"] = op.OpId, ["by"] = o["by"]!.DeepClone(), ["l"] = o["l"]!.DeepClone() };
            return Task.FromResult(true);
        }

        /// <summary>
        /// Hands back a deep copy, so nothing the run does to the read-back can change `_cloud`.
        /// </summary>
        public Task<JsonNode?> ReadBackAsync(CancellationToken ct) => Task.FromResult<JsonNode?>(t._cloud.DeepClone());

        public async Task<string> PrintAsync(KitchenDocument doc, string opId, KitchenPrintTarget target, CancellationToken ct)
        {
            var body = new JsonObject { ["document"] = doc.ToJson(), ["opId"] = opId, ["role"] = target.Role, ["deviceId"] = target.DeviceId };
            var reply = await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(t._bridge.Port), body, ct);
            // Only an answered reply that parses as `Printed` counts as "printed". No answer or
            // any other outcome is "failed".
            return reply is BridgeHttpReply.Answered a && LanPrintOutcome.FromHttp(a.Status, a.Body) is LanPrintOutcome.Printed ? "printed" : "failed";
        }

        /// <summary>
        /// Returns at once, so poll and retry waits take no time.
        /// </summary>
        public Task DelayAsync(int ms, CancellationToken ct) => Task.CompletedTask;
    }

    // Drives a run the way the register's kitchen print does.
    private async Task<string> Outcome(KitchenPrintLedger ledger, string device, params KitchenTicketLine[] lines)
    {
        var io = new Io(this);
        // Order "o1" at station "hot" with a fixed clock, so any time the run stores or prints is
        // the same on every run.
        var run = new KitchenPrintRun("o1", "hot", lines, new KitchenTicketData { OrderNumber = "12" }, ledger, Target, device,
            null, null, [10], () => DateTimeOffset.FromUnixTimeMilliseconds(1_700_000_000_000));
        var step = run.Start();
        // Each step's result is fed to the run, which returns the next step. A step kind the loop
        // does not know throws rather than spinning.
        while (step is not KitchenPrintStep.Done)
            step = step switch
            {
                KitchenPrintStep.Submit s => run.OnSubmitted(await io.SubmitAsync(s.Op, default)),
                KitchenPrintStep.Poll => run.OnReadBack(await io.ReadBackAsync(default)),
                KitchenPrintStep.Print p => run.OnPrinted(await io.PrintAsync(p.Doc, p.OpId, p.Target, default)),
                _ => throw new InvalidOperationException(),
            };
        return ((KitchenPrintStep.Done)step).Outcome;
    }

    private static KitchenTicketLine L(string id, string name, double qty, bool cancelled = false) =>
        new() { LineId = id, Name = name, Qty = qty, Cancelled = cancelled };

    /// <summary>
    /// For each queued job, keeps only row texts containing " × " (the item rows) and joins them
    /// with "|", giving one string per printed ticket.
    /// </summary>
    private List<string> Printed() => _bridge.PrinterQueue.Select(j => string.Join("|",
        j["document"]!["rows"]!.AsArray().Select(r => r!["text"]?.GetValue<string>()).Where(t => t is not null && t.Contains(" × ")))).ToList();

    [Fact]
    public async Task A_batch_is_claimed_printed_and_recorded_and_the_next_one_prints_only_the_change()
    {
        var ledger = new KitchenPrintLedger();
        // The first run claims, prints and records batch 1. The cloud names "pos-A" as claimer,
        // and the printed job carries the cloud's op id.
        Assert.Equal("printed", await Outcome(ledger, "pos-A", L("l1", "Burger", 2), L("l2", "Fries", 1)));
        Assert.Equal(1, ledger.Get("o1", "hot")!.N);
        Assert.Equal("pos-A", _cloud["hot"]!["by"]!.GetValue<string>());
        Assert.Equal(_cloud["hot"]!["op"]!.GetValue<string>(), _bridge.PrinterQueue.Single()["opId"]!.GetValue<string>());

        // Another register sees the same change: the cloud already has the batch, so it prints nothing.
        var other = new KitchenPrintLedger();
        Assert.Equal("skipped", await Outcome(other, "pos-B", L("l1", "Burger", 2), L("l2", "Fries", 1)));
        Assert.Equal(1, other.Get("o1", "hot")!.N);

        // Against ledger batch 1, Burger going from 2 to 3 prints "1 × Burger" and the cancelled
        // Fries prints "-1 × Fries", so the second ticket holds only the difference.
        Assert.Equal("printed", await Outcome(ledger, "pos-A", L("l1", "Burger", 3), L("l2", "Fries", 1, cancelled: true)));
        Assert.Equal(["2 × Burger|1 × Fries", "1 × Burger|-1 × Fries"], Printed());
        Assert.Equal(2, ledger.Get("o1", "hot")!.N);
        // With the ledger already at Burger 3 and Fries voided, nothing differs, so the run prints
        // nothing and says so.
        Assert.Equal("nothing", await Outcome(ledger, "pos-A", L("l1", "Burger", 3)));
    }

    [Fact]
    public async Task A_failed_printer_leaves_the_ledger_so_the_retry_prints_the_claimed_batch_once()
    {
        var ledger = new KitchenPrintLedger();
        _bridge.FailPrints = 1;
        // The failed print leaves no ledger entry and no queued job, but the cloud claim taken
        // before printing stays.
        Assert.Equal("failed", await Outcome(ledger, "pos-A", L("l1", "Soup", 1)));
        Assert.Null(ledger.Get("o1", "hot"));
        Assert.Empty(_bridge.PrinterQueue);

        // The claim from the first try is this register's own, so the retry prints under the same op id.
        Assert.Equal("printed", await Outcome(ledger, "pos-A", L("l1", "Soup", 1)));
        // Exactly one job is printed, under the op id the cloud kept from the first try, and the
        // ledger ends at batch 1.
        Assert.Equal(_cloud["hot"]!["op"]!.GetValue<string>(), _bridge.PrinterQueue.Single()["opId"]!.GetValue<string>());
        Assert.Equal(1, ledger.Get("o1", "hot")!.N);
    }

    [Fact]
    public void Copies_go_in_one_job_only_where_the_printer_prints_copies()
    {
        // Only kp-1 lists the `print.copies` capability, and neither device lists any rotation
        // capability.
        var devices = JsonNode.Parse("""{"devices":[{"id":"kp-1","role":"kitchen_printer","caps":["print.copies"]},{"id":"kp-2","role":"kitchen_printer"}]}""");
        var doc = new KitchenDocument("kitchen.ticket", 42, null, 3, []) { Rotate = 180 };
        Assert.True(KitchenPrintJobs.NeedsCaps(doc));
        var one = KitchenPrintJobs.Plan(doc, KitchenPrinterCaps.FromDevices(devices, "kp-1", "kitchen_printer"));
        // On kp-1, the three copies travel in one job. Rotation is reported as skipped and reset
        // to 0 because the device lists no way to rotate.
        Assert.Equal((3, 1, true, 0), (one.Doc.Copies, one.Repeat, one.RotateSkipped, one.Doc.Rotate));
        var each = KitchenPrintJobs.Plan(doc, KitchenPrinterCaps.FromDevices(devices, "kp-2", "kitchen_printer"));
        // On kp-2, the document goes out as one copy repeated three times.
        Assert.Equal((1, 3), (each.Doc.Copies, each.Repeat));
    }

    public void Dispose() => _bridge.Dispose();
}
