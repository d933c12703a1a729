using System.Collections.Generic;
using System.Linq;
using DravaTra.Sync;
using Garvora.Sync;

namespace DravaTra.App.Session;

// Top-level sync summary and current-problem list for the shell's poll.
//   - Items are the attention rows (quarantined, failed, or uncertain /
//     recovering financial commands), capped at AttentionLimit.
//   - Health is built from the counted heads.  Heads that need a body reuse
//     the body pinned on the previous pass when there is one, refreshing
//     its phase and bridge state from the current head; otherwise the body
//     delivered with the head is used.  Only bodies seen in this pass stay
//     pinned.
// A writer holding the journal falls back to the status-only snapshot; the
// next pass re-reads.
internal sealed class PosSyncSummaryReader
{
    public const int AttentionLimit = 200;
    private readonly int _pageSize;
    /// <summary>
    /// Keyed by sequence and operation id, so a head for the same operation under a different Seq
    /// does not reuse an earlier body.
    /// </summary>
    private Dictionary<(long Seq, string Id), PosSyncHealth.Entry> _bodies = new();

    public PosSyncSummaryReader(int pageSize = 256)
    {
        if (pageSize <= 0) throw new ArgumentOutOfRangeException(nameof(pageSize));
        _pageSize = pageSize;
    }

    // Test witness: passes that ran and head digest reads that happened.
    public long Passes { get; private set; }
    public long Heads { get; private set; }
    public long Bodies { get; private set; }
    public int CachedBodies => _bodies.Count;

    // Something to put on the past-failures page at all.
    public static bool WantsItems(SyncStatus status) =>
        status.UncertainFinancial > 0 || status.Failed > 0;

    // Membership rule for the attention list.
    public static bool IsAttention(JournalRow h) =>
        h.IsQuarantined || h.State is CommandState.Failed or CommandState.QuarantineRequested
        || (h.Financial && h.State is CommandState.Uncertain or CommandState.Recovering);

    // Inputs for the health snapshot beyond the journal itself.
    public sealed record HealthContext(
        long NowMs,
        string? LocationId,
        string? InstallationId,
        string? Surface,
        IReadOnlySet<string>? BridgeHeld = null,
        long? LastCloudReceiptMs = null,
        PosSyncHealth.Window? Window = null,
        PosSyncHealth.Storage? Storage = null);

    /// <summary>
    /// Passing null heads gives a snapshot built from status alone.
    /// </summary>
    public static PosSyncHealth.Snapshot Unread(SyncStatus status, HealthContext c) =>
        PosSyncHealth.FromJournal(
            heads: null, status, c.NowMs,
            c.LocationId, c.InstallationId, c.Surface,
            c.BridgeHeld, c.LastCloudReceiptMs, c.Window, c.Storage);

    public async Task<Result> ReadAsync(
        CommandJournal journal, SyncStatus status, HealthContext c)
    {
        // Counted before the read, so a pass that meets a writer still counts.
        Passes++;
        var wantItems = WantsItems(status);
        var held = c.BridgeHeld;
        var entries = new List<PosSyncHealth.Entry>();
        var attention = new List<CommandRecord>();
        // This collects this pass's bodies. It replaces the pinned set only when the read
        // completes, so a writer fault leaves the previous pins in place.
        var seen = new Dictionary<(long Seq, string Id), PosSyncHealth.Entry>();
        try
        {
            // Matching heads are attention rows (when items are wanted) and
            // counted heads that need a body not pinned yet.
            await journal.ForEachVisibleHeadAsync(_pageSize,
                matches: h =>
                    (wantItems && IsAttention(h))
                    || (PosSyncHealth.Counted(h) && PosSyncHealth.NeedsBody(h)
                        && !_bodies.ContainsKey((h.Seq, h.OperationId))),
                onPage: page =>
                {
                    foreach (var (h, rec) in page)
                    {
                        Heads++;
                        if (rec != null) Bodies++;
                        // A head delivered without a body is never listed, even if it qualifies.
                        // Once AttentionLimit rows are held, further attention heads still feed
                        // health but are not listed.
                        if (wantItems && rec != null && IsAttention(h)
                            && attention.Count < AttentionLimit)
                            attention.Add(rec);
                        // Uncounted heads serve only the attention list.
                        if (!PosSyncHealth.Counted(h)) continue;
                        if (!PosSyncHealth.NeedsBody(h))
                        {
                            // The head alone yields the entry; no body is used.
                            var head_entry = PosSyncHealth.EntryOf(h, null, held);
                            if (head_entry != null) entries.Add(head_entry);
                            continue;
                        }
                        var key = (h.Seq, h.OperationId);
                        PosSyncHealth.Entry? entry;
                        // If the overlay yields no entry, entry stays null and the key is not
                        // carried into seen, so that body is unpinned.
                        if (_bodies.TryGetValue(key, out var pinned))
                        {
                            // Pinned body with the current head's phase and
                            // bridge state laid over it.
                            entry = PosSyncHealth.EntryOf(h, null, held) is { } overlaid
                                ? pinned with {
                                    Phase = overlaid.Phase,
                                    Bridge = overlaid.Bridge
                                } : null;
                        }
                        else if (rec == null) continue;
                        else entry = PosSyncHealth.EntryOf(h, rec, held);
                        if (entry != null)
                        {
                            // A key repeated within one pass keeps its last entry in seen, while
                            // entries receives each one.
                            seen[key] = entry;
                            entries.Add(entry);
                        }
                    }
                }).ConfigureAwait(false);
        }
        catch (JournalWriteException jex)
        {
            // A writer owns the lock right now; the next pass re-reads.
            return new Result(null, Unread(status, c), jex);
        }
        // Replacing rather than merging drops pins for heads not seen this pass, so the cache
        // never outgrows one pass's heads.
        _bodies = seen;      // keep only the bodies seen in this pass
        var snapshot = PosSyncHealth.Build(new PosSyncHealth.Input(
            entries, c.NowMs, c.LocationId, c.InstallationId, c.Surface,
            null, c.LastCloudReceiptMs, status.Failed, status.OthersWaiting,
            c.Window, c.Storage));
        // The attention list is capped at AttentionLimit rows.
        IReadOnlyList<SyncQueueItem> items = wantItems
            ? SyncQueueView.Items(attention)
            : Array.Empty<SyncQueueItem>();
        return new Result(items, snapshot, null);
    }

    // One pass's semantic output.  `Items` is null when a writer held the
    // journal, and empty when WantsItems is false.
    public sealed record Result(
        IReadOnlyList<SyncQueueItem>? Items,
        PosSyncHealth.Snapshot Health,
        Exception? Error = null);
}
