/*
 * Checks CommandJournal, stored in SQLite, and SyncEngine against a transport that plays back
 * scripted outcomes. The tests cover send order, back-off after a failed send, refused and broken
 * commands, the queue view, and acknowledging. The journal's clock is the _now field, so back-off
 * windows pass by moving it forward.
 */
using Garvora.Core.Cache;
using Garvora.Sync;

namespace DravaTra.Tests.Device;

public sealed class SyncJournalTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("journal-").FullName;
    /// <summary>
    /// The journal's clock in milliseconds.
    /// </summary>
    private long _now = 1_000_000;

    private sealed class Cloud : ICommandTransport
    {
        /// <summary>
        /// Outcomes are taken in order, and every send after they run out is Delivered. Only
        /// delivered commands are recorded, and a Rejected outcome carries the reason
        /// "shift_closed".
        /// </summary>
        public Queue<CommandSendOutcome> Next { get; } = new();
        public List<string> Received { get; } = [];

        public Task<CommandSendResult> SendAsync(CommandRecord command, CancellationToken ct)
        {
            var outcome = Next.Count > 0 ? Next.Dequeue() : CommandSendOutcome.Delivered;
            if (outcome == CommandSendOutcome.Delivered) Received.Add(command.Type);
            return Task.FromResult(new CommandSendResult(outcome, outcome == CommandSendOutcome.Rejected ? "shift_closed" : null));
        }
    }

    private (CommandJournal, SyncEngine, Cloud) Open()
    {
        // The journal reads _now on each call, so moving the field moves its clock.
        var journal = new CommandJournal(new SqliteCommandStore(Path.Combine(_dir, "j.db")), "acc-1", () => _now);
        var cloud = new Cloud();
        // Commands whose target starts with "rpc:" go to this transport.
        return (journal, new SyncEngine(journal, [("rpc:", cloud)]), cloud);
    }

    [Fact]
    public async Task Commands_are_sent_in_journal_order_and_replayed_after_a_failed_send()
    {
        var (journal, engine, cloud) = Open();
        foreach (var t in new[] { "shift.open", "receipt.sale", "shift.close" })
            await journal.AppendAsync(t, "rpc:cash-shift", "{}");

        // Only the first send fails; every send after it is delivered.
        cloud.Next.Enqueue(CommandSendOutcome.NotSent);
        Assert.Equal(0, await engine.DrainOnceAsync());
        Assert.Empty(cloud.Received); // nothing overtakes the row that failed
        Assert.Equal(3, journal.Status.Waiting);
        Assert.Equal(CommandState.Deferred, (await journal.SnapshotAsync())[0].State);

        Assert.Equal(0, await engine.DrainOnceAsync()); // still inside its back-off
        // Advancing by the first back-off step lets all three rows go in one pass, in journal
        // order.
        _now += SyncEngine.BackoffMs(1);
        Assert.Equal(3, await engine.DrainOnceAsync());
        Assert.Equal(["shift.open", "receipt.sale", "shift.close"], cloud.Received);
        Assert.Equal(0, journal.Status.Waiting);
    }

    [Fact]
    public async Task A_refused_command_waits_for_the_cashier_and_a_broken_money_command_is_uncertain()
    {
        var (journal, engine, cloud) = Open();
        // The second command is marked financial, so its Broken send is treated differently from
        // the refused one.
        var refused = await journal.AppendAsync("shift.close", "rpc:cash-shift", "{}");
        await journal.AppendAsync("receipt.sale", "rpc:receipts", "{}", financial: true);
        cloud.Next.Enqueue(CommandSendOutcome.Rejected);
        cloud.Next.Enqueue(CommandSendOutcome.Broken);

        await engine.DrainOnceAsync();
        // After one drain nothing waits: the refused row did not block the second one, and each of
        // the two is counted once.
        Assert.Equal(new SyncStatus(0, 1, 1), journal.Status);
        // The queue view lists a single item, the refused command as Rejected.
        var item = Assert.Single(SyncQueueView.Items(await journal.SnapshotAsync()));
        Assert.Equal((refused.OperationId, SyncQueueKind.Rejected), (item.OperationId, item.Kind));
        // Acknowledging the refused command clears it from the failed count.
        Assert.False(await journal.DiscardQuarantinedAsync(refused.OperationId)); // only set-aside rows can be dropped
        Assert.True(await journal.AcknowledgeAsync(refused.OperationId));
        Assert.Equal(0, journal.Status.Failed);
    }

    public void Dispose()
    {
        // Pooled connections hold the database file open, so the pools are cleared before the
        // folder is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }
}
