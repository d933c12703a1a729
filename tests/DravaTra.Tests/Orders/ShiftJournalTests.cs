/*
 * Sends cash-shift commands through a command journal stored in SQLite and a sync engine that
 * routes "rpc:" commands to the `Cloud` transport. A delivered command's answer is stored under
 * its operation id and taken once by the journal. A command sent while the cloud is down stays
 * queued until a retry and drain send it. A refusal returns the cloud's code, and a missing engine
 * means nothing is sent.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvora.Core.Cache;
using Garvora.Orders.Data;
using Garvora.Sync;

namespace DravaTra.Tests.Orders;

public sealed class ShiftJournalTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary directory and database, removed in `Dispose`.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("shift-journal-").FullName;
    private readonly Cloud _cloud = new();
    private readonly SyncEngine _engine;

    // The cash-shift endpoint: answers each command it applies (kept for the journal to take), or is unreachable.
    private sealed class Cloud : ICommandTransport
    {
        public bool Down { get; set; }
        public string? Refuse { get; set; }
        public ConcurrentDictionary<string, string> Answers { get; } = new();
        public List<string> Applied { get; } = [];

        /// <summary>
        /// Down yields `NotSent` and a set `Refuse` code yields `Rejected`. Otherwise the command
        /// is recorded as applied and its answer stored under the operation id.
        /// </summary>
        public Task<CommandSendResult> SendAsync(CommandRecord c, CancellationToken ct)
        {
            if (Down) return Task.FromResult(new CommandSendResult(CommandSendOutcome.NotSent, "ConnectionError"));
            if (Refuse is { } code) return Task.FromResult(new CommandSendResult(CommandSendOutcome.Rejected, code));
            Applied.Add(c.Type + " " + c.Entity);
            Answers[c.OperationId] = """{"shiftId":"s1","ok":true}""";
            return Task.FromResult(new CommandSendResult(CommandSendOutcome.Delivered, null, Answers[c.OperationId]));
        }
    }

    public ShiftJournalTests()
    {
        var journal = new CommandJournal(new SqliteCommandStore(Path.Combine(_dir, "j.db")), "acc-1");
        // Commands of type "rpc:" go to the in-memory cloud transport.
        _engine = new SyncEngine(journal, [("rpc:", _cloud)]);
    }

    private ShiftJournalCommands Commands(int waitMs) =>
        new(new ShiftJournal(() => _engine, id => _cloud.Answers.TryRemove(id, out var a) ? a : null, waitMs, null));

    [Fact]
    public async Task A_shift_opens_through_the_journal_and_gets_the_clouds_answer()
    {
        var open = await Commands(2000).OpenAsync("s1", new JsonObject { ["float"] = 100 }, default);

        Assert.Contains("\"shiftId\":\"s1\"", Assert.IsType<JournalRpcResult.Delivered>(open).ReplyJson);
        Assert.Equal(["shift.open s1"], _cloud.Applied);
        // A delivered command leaves no row in the journal.
        Assert.Empty(await _engine.Journal.SnapshotAsync());
    }

    [Fact]
    public async Task Offline_the_command_stays_queued_and_goes_out_in_order_when_the_cloud_is_back()
    {
        _cloud.Down = true;
        // With the cloud down and a 50 ms wait, the command comes back as queued and stays in the
        // journal as a financial row.
        var cash = await Commands(50).CashAsync("s1", new JsonObject { ["amount"] = -20 }, default);
        Assert.IsType<JournalRpcResult.Queued>(cash);
        var row = Assert.Single(await _engine.Journal.SnapshotAsync());
        Assert.True(row.Financial);

        _cloud.Down = false;
        // The retry marks the row due now, so a single drain sends exactly one command and empties
        // the journal.
        await _engine.Journal.RetryNowAsync(row.OperationId);
        Assert.Equal(1, await _engine.DrainOnceAsync());
        Assert.Equal(["shift.cash s1"], _cloud.Applied);
        Assert.Empty(await _engine.Journal.SnapshotAsync());
    }

    [Fact]
    public async Task A_refused_close_comes_back_with_the_clouds_code_and_no_journal_means_no_send()
    {
        _cloud.Refuse = "shift_has_open_orders";
        var close = Assert.IsType<JournalRpcResult.Refused>(await Commands(2000).CloseAsync("s1", new JsonObject(), default));
        Assert.Equal("shift_has_open_orders", close.Code);
        Assert.IsType<JournalRpcResult.NoJournal>(
            await new ShiftJournal(() => null, _ => null, 10, null).SendAsync("shift.open", "s2", new JsonObject(), true, default));
    }

    public void Dispose()
    {
        // SQLite's pooled connections keep the database file open, so the pools are cleared before
        // the directory is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }
}
