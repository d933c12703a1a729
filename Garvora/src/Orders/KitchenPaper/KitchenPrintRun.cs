using System.Globalization;
using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// One station's print of an order as a step machine: work out the next batch from the ledger; with a device id,
/// claim it in the cloud and read the claim back (another register's claim skips the batch, an unreadable cloud
/// prints anyway); print; and on paper move the ledger to the batch. A failed print leaves the ledger as it was,
/// so the batch is printed again on retry.
/// </summary>
public sealed class KitchenPrintRun(
    string orderId, string stationId, IReadOnlyList<KitchenTicketLine> lines, KitchenTicketData ticket,
    KitchenPrintLedger ledger, KitchenPrintTarget target, string? deviceId, JsonNode? prints,
    Action<string>? trace, IReadOnlyList<int>? pollMs, Func<DateTimeOffset> now,
    Func<KitchenTicketData, KitchenDocument>? build = null)
{
    /// <summary>Read-back waits when the caller gives none.</summary>
    public static readonly IReadOnlyList<int> DefaultPollMs = [300, 600, 1200];

    private readonly IReadOnlyList<int> _polls = pollMs is { Count: > 0 } ? pollMs : DefaultPollMs;
    private KitchenPendingBatch? _batch;
    private string _opId = "";
    private double _expected;
    private int _poll;

    public KitchenPrintStep Start()
    {
        KitchenLedger.AdoptCanon(ledger, orderId, stationId, prints, NowMs);
        _batch = KitchenLedger.Pending(orderId, stationId, lines, ledger);
        if (_batch is null) return Done("nothing");
        _opId = KitchenLedger.OpId(orderId, _batch.BatchId, stationId);
        if (string.IsNullOrEmpty(deviceId)) return PrintStep();
        _expected = _batch.BatchNo - 1;
        if (prints is not null && KitchenLedger.ClaimVerdict(prints, stationId, _opId, _expected, deviceId) is "mine" or "theirs")
            return Done("skipped");
        return new KitchenPrintStep.Submit(new KitchenPrintClaimOp(KitchenLedger.StationKey(stationId), _opId, _expected,
            deviceId, now().UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
            KitchenLedger.ClaimLinesOf(_batch.Next)));
    }

    /// <summary>A taken or refused claim alike is read back: a refusal may mean another register has the batch.</summary>
    public KitchenPrintStep OnSubmitted(bool submitted)
    {
        trace?.Invoke(_opId + ": claim " + (submitted ? "sent" : "not taken"));
        return new KitchenPrintStep.Poll(_polls[0]);
    }

    public KitchenPrintStep OnReadBack(JsonNode? read)
    {
        if (_batch is null) return Done("nothing");
        if (read is null) return PrintStep();
        switch (KitchenLedger.ClaimVerdict(read, stationId, _opId, _expected, deviceId))
        {
            case "mine":
                return PrintStep();
            case "theirs":
                KitchenLedger.AdoptCanon(ledger, orderId, stationId, read, NowMs);
                trace?.Invoke(_opId + ": claimed by another register");
                return Done("skipped");
        }
        // Not recorded yet: wait longer, and print once the waits run out rather than lose the paper.
        return ++_poll < _polls.Count ? new KitchenPrintStep.Poll(_polls[_poll]) : PrintStep();
    }

    public KitchenPrintStep OnPrinted(string outcome)
    {
        if (_batch is null || outcome == "failed") return Done("failed");
        ledger.Set(orderId, stationId, new KitchenLedgerEntry(NowMs, _batch.Next.Clone(), _batch.BatchNo));
        return Done(outcome);
    }

    private KitchenPrintStep PrintStep()
    {
        var data = ticket with { Lines = _batch!.Lines, Voids = _batch.Voids, BatchNo = _batch.BatchNo };
        return new KitchenPrintStep.Print(build?.Invoke(data) ?? KitchenTicket.Build(data), _opId, target, _batch);
    }

    private KitchenPrintStep Done(string outcome)
    {
        trace?.Invoke(orderId + "/" + stationId + ": " + outcome);
        return new KitchenPrintStep.Done(outcome);
    }

    private long NowMs => now().ToUnixTimeMilliseconds();
}
