using Garvora.Sync;

namespace Garvora.Orders.Data;

/// <summary>What the sync journal says about an order's payments, as ports for the order controller.</summary>
public static class PosJournalPorts
{
    /// <summary>Whether a payment of the order broke on its way and the cloud may or may not have it.</summary>
    public static Func<string, CancellationToken, Task<bool>> PaymentUncertainOf(Func<SyncEngine?> engine) =>
        (orderId, ct) => AnyAsync(engine, orderId, s => s is CommandState.Uncertain or CommandState.Recovering, ct);

    /// <summary>Whether a payment of the order still waits in the journal to be sent.</summary>
    public static Func<string, CancellationToken, Task<bool>> PaymentQueuedOf(Func<SyncEngine?> engine) =>
        (orderId, ct) => AnyAsync(engine, orderId, s => s is CommandState.Pending or CommandState.InFlight or CommandState.Deferred, ct);

    private static async Task<bool> AnyAsync(Func<SyncEngine?> engine, string orderId, Func<CommandState, bool> state, CancellationToken ct)
    {
        if (engine() is not { } e) return false;
        var rows = await e.Journal.SnapshotAsync(ct).ConfigureAwait(false);
        return rows.Any(r => r.Financial && string.Equals(r.Entity, orderId, StringComparison.OrdinalIgnoreCase) && state(r.State));
    }
}
