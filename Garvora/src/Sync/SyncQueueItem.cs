namespace Garvora.Sync;

/// <summary>Why a journal command needs the cashier.</summary>
public enum SyncQueueKind { Rejected, Conflict, Quarantined }

/// <summary>A journal command shown to the cashier, with the decision it waits for.</summary>
public sealed record SyncQueueItem(string OperationId, SyncQueueKind Kind, string Type, string? Entity, string? Code, bool Financial, long CreatedAtMs);

/// <summary>Turns journal records into the cashier's list of commands that need a decision.</summary>
public static class SyncQueueView
{
    /// <summary>Conflicts are server refusals whose code says the data changed meanwhile.</summary>
    public static IReadOnlyList<SyncQueueItem> Items(IEnumerable<CommandRecord> records) => records
        .Select(r => r.Quarantine is not null || r.State == CommandState.QuarantineRequested
            ? new SyncQueueItem(r.OperationId, SyncQueueKind.Quarantined, r.Type, r.Entity, r.Code, r.Financial, r.CreatedAtMs)
            : r.State == CommandState.Failed
                ? new SyncQueueItem(r.OperationId, r.Code is "conflict" or "stale" or "version_conflict" ? SyncQueueKind.Conflict : SyncQueueKind.Rejected,
                    r.Type, r.Entity, r.Code, r.Financial, r.CreatedAtMs)
                : null)
        .OfType<SyncQueueItem>()
        .OrderBy(i => i.CreatedAtMs)
        .ToList();
}
