using System.Text.Json;
using Garvora.Core.Support;
using Garvora.Device;

namespace DravaTra.Card;

/// <summary>
/// One card charge at a time on the terminal, journaled so no approval is lost. The charge is written to the
/// journal before the terminal is asked; an approval goes to the owner (<c>onApproved</c>) and leaves the journal
/// once the owner recorded it (<see cref="Settled"/>); a decline or a request that never reached the terminal
/// drops it. When the answer is lost the terminal is asked by operation id, and when it cannot tell, the cashier
/// decides from the terminal's slip (<c>onManualDecision</c>). Charges left in the journal by an earlier run are
/// settled the same way by <see cref="CheckPendingAsync"/>.
/// </summary>
public sealed class CardChargeFlow(
    ITerminalTransport terminal,
    IJournalStorage journal,
    Action<CardChargeRequest, string, CardTerminalPayment, ReaderTip> onApproved,
    Action<PosChargeJournalEntry, bool, string> onManualDecision,
    Func<DateTimeOffset>? now = null)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly Lock _gate = new();
    private readonly Queue<PosChargeJournalEntry> _pending = new();
    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);

    public StateCell<CardChargeState> State { get; } = new(new CardChargeState.Idle());

    /// <summary>A charge runs or waits for a decision: no other charge may start.</summary>
    public bool Busy => State.Value is not CardChargeState.Idle;

    /// <summary>Journals and runs <paramref name="request"/> on the terminal.</summary>
    public async Task StartAsync(CardChargeRequest request)
    {
        var opId = Guid.CreateVersion7(_now()).ToString("N");
        var entry = PosChargeJournalEntry.Of(request, opId, _now());
        try { Save(entry); }
        catch (JsonException) { State.Value = new CardChargeState.JournalFault(request.LocationId, "corrupt", request); return; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            State.Value = new CardChargeState.JournalFault(request.LocationId, "write", request);
            return;
        }
        State.Value = new CardChargeState.Charging(request, opId, false);
        TerminalOutcome<TerminalChargeResult> o;
        try
        {
            o = await terminal.ChargeAsync(new TerminalChargeRequest(opId, request.LocationId, request.AmountMinor, request.Currency,
                request.OrderId, request.OrderNumber, request.DeviceId, request.TipMode)).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { o = new(false, false, null, e.Message); }
        if (o is { Ok: true, Value: { Approved: true } r }) Approve(entry, r, false);
        else if (o.Ok || o.NotSent)
        {
            Drop(entry);
            State.Value = new CardChargeState.Declined(request, o.Value?.Message ?? o.Error ?? "declined", true, o.Ok);
        }
        else await CheckAsync(entry, true).ConfigureAwait(false);
    }

    /// <summary>Settles the charges an earlier run left in the journal of <paramref name="locationId"/>, one after another.</summary>
    public async Task CheckPendingAsync(string locationId)
    {
        if (Busy) return;
        List<PosChargeJournalEntry> entries;
        try { entries = Load(locationId); }
        catch (JsonException) { State.Value = new CardChargeState.JournalFault(locationId, "corrupt", null); return; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            State.Value = new CardChargeState.JournalFault(locationId, "read", null);
            return;
        }
        lock (_gate)
        {
            _pending.Clear();
            foreach (var e in entries.OrderBy(e => e.At, StringComparer.Ordinal)) _pending.Enqueue(e);
        }
        await NextAsync().ConfigureAwait(false);
    }

    /// <summary>Tries again what the sheet shows: the declined charge, the failed journal, or the terminal's answer.</summary>
    public Task RetryAsync() => State.Value switch
    {
        CardChargeState.Declined d => StartAsync(d.Request),
        CardChargeState.JournalFault { Problem: "write", Request: { } r } => StartAsync(r),
        CardChargeState.JournalFault { Problem: "read" } f => Reset(() => CheckPendingAsync(f.LocationId)),
        CardChargeState.Recovery { Stage: RecoveryStage.OperatorResolution } rec => CheckAsync(rec.Entry, rec.Live),
        _ => Task.CompletedTask,
    };

    /// <summary>The cashier takes another method after a decline: nothing was charged.</summary>
    public void DismissDeclined()
    {
        if (State.Value is CardChargeState.Declined or CardChargeState.JournalFault { Problem: "write" })
            State.Value = new CardChargeState.Idle();
    }

    /// <summary>The cashier's verdict on the live charge the terminal could not account for: paid goes to the owner as a manual payment.</summary>
    public void OperatorResolves(bool paid)
    {
        if (State.Value is not CardChargeState.Recovery { Live: true, Stage: RecoveryStage.OperatorResolution } r) return;
        onManualDecision(r.Entry, paid, paid ? "terminal slip" : "no slip");
        if (paid) Approve(r.Entry, null, true);
        else { Drop(r.Entry); State.Value = new CardChargeState.Idle(); }
    }

    /// <summary>A journal charge the cashier found paid.</summary>
    public void RecoveryOperatorPaid() => Decide(RecoveryStage.OperatorResolution, true, "operator found it paid");

    /// <summary>A journal charge the cashier found not paid.</summary>
    public void RecoveryOperatorNotPaid() => Decide(RecoveryStage.OperatorResolution, false, "operator found it not paid");

    /// <summary>The terminal's confirmed approval of a journal charge was taken note of (or voided).</summary>
    public void RecoveryDismissApproved() => Decide(RecoveryStage.Checking, true, "terminal approved");

    /// <summary>Hides a journal charge or fault until the next check; the journal keeps it.</summary>
    public void HideRecovery()
    {
        if (State.Value is CardChargeState.Recovery { Live: false } or CardChargeState.JournalFault { Problem: not "write" })
        {
            lock (_gate) _pending.Clear();
            State.Value = new CardChargeState.Idle();
        }
    }

    /// <summary>Moves an unreadable journal aside so charging can go on.</summary>
    public async Task SetAsideCorruptJournalAsync()
    {
        if (State.Value is not CardChargeState.JournalFault { Problem: "corrupt" } f) return;
        await Task.Run(() => { lock (_gate) journal.SetAside(f.LocationId); }).ConfigureAwait(false);
        State.Value = new CardChargeState.Idle();
    }

    /// <summary>The owner recorded the payment: the charge leaves the journal.</summary>
    public void Settled(string locationId, string opId)
    {
        lock (_gate)
        {
            var entries = Load(locationId);
            if (entries.RemoveAll(e => e.OpId == opId) > 0) Store(locationId, entries);
        }
    }

    private void Decide(RecoveryStage stage, bool paid, string how)
    {
        if (State.Value is not CardChargeState.Recovery { Live: false } r || r.Stage != stage) return;
        onManualDecision(r.Entry, paid, how);
        Drop(r.Entry);
        _ = NextAsync();
    }

    private async Task NextAsync()
    {
        PosChargeJournalEntry? next;
        lock (_gate) _pending.TryDequeue(out next);
        if (next is null) State.Value = new CardChargeState.Idle();
        else if (next.Approved) State.Value = new CardChargeState.Recovery(next, RecoveryStage.Checking, true, false);
        else await CheckAsync(next, false).ConfigureAwait(false);
    }

    private async Task CheckAsync(PosChargeJournalEntry entry, bool live)
    {
        State.Value = live
            ? new CardChargeState.Charging(entry.Request, entry.OpId, true)
            : new CardChargeState.Recovery(entry, RecoveryStage.Checking, null, false);
        TerminalOutcome<TerminalTransactionStatus> o;
        try { o = await terminal.ReconcileAsync(entry.OpId, entry.DeviceId).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { o = new(false, false, null, e.Message); }
        if (o is { Ok: true, Value.Approved: true })
        {
            var tx = o.Value.Transaction;
            if (live) { Approve(entry, tx, false); return; }
            var approved = entry with { Approved = true, TransactionId = tx?.TransactionId ?? entry.TransactionId, TipMinor = tx?.TipMinor };
            TrySave(approved);
            State.Value = new CardChargeState.Recovery(approved, RecoveryStage.Checking, true, false);
        }
        else if (o is { Ok: true, Value.NotCharged: true })
        {
            Drop(entry);
            if (live) State.Value = new CardChargeState.Declined(entry.Request, o.Value.Transaction?.Message ?? "declined", true, true);
            else await NextAsync().ConfigureAwait(false);
        }
        else State.Value = new CardChargeState.Recovery(entry, RecoveryStage.OperatorResolution, null, live);
    }

    private void Approve(PosChargeJournalEntry entry, TerminalChargeResult? r, bool manual)
    {
        var approved = entry with { Approved = true, TransactionId = r?.TransactionId ?? entry.TransactionId, TipMinor = r?.TipMinor };
        TrySave(approved);
        State.Value = new CardChargeState.Idle();
        onApproved(entry.Request, entry.OpId, CardTerminalPayment.From(approved, r, manual), ReaderTip.Of(entry.TipMode, r?.TipMinor));
    }

    private async Task Reset(Func<Task> then)
    {
        State.Value = new CardChargeState.Idle();
        await then().ConfigureAwait(false);
    }

    private void Save(PosChargeJournalEntry entry)
    {
        lock (_gate)
        {
            var entries = Load(entry.LocationId);
            entries.RemoveAll(e => e.OpId == entry.OpId);
            entries.Add(entry);
            Store(entry.LocationId, entries);
        }
    }

    private void TrySave(PosChargeJournalEntry entry)
    {
        try { Save(entry); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
    }

    private void Drop(PosChargeJournalEntry entry)
    {
        try { Settled(entry.LocationId, entry.OpId); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
    }

    private List<PosChargeJournalEntry> Load(string locationId) =>
        journal.Read(locationId) is { Length: > 0 } text
            ? JsonSerializer.Deserialize<List<PosChargeJournalEntry>>(text, Json) ?? []
            : [];

    private void Store(string locationId, List<PosChargeJournalEntry> entries)
    {
        if (entries.Count == 0) journal.Delete(locationId);
        else journal.Write(locationId, JsonSerializer.Serialize(entries, Json));
    }
}
