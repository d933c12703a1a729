/*
 * Submits a folio signal through SyncRuntime and follows it into the SQLite journal, where it
 * waits as pending. One engine drain sends it over RPC to a local CloudApiServer, and the journal
 * is then empty. The transport maps "cash-shift" and every "signal:" name to routes on the
 * server's base address.
 */
using System.Text.Json.Nodes;
using DravaTra.Stubs.CloudApi;
using Garvora.Auth;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Signal;
using Garvora.Sync;

namespace DravaTra.Tests.Device;

public sealed class SignalJournalSendTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own app-data folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("signals-").FullName;

    /// <summary>
    /// Always signed in, so sending is never held back for identity.
    /// </summary>
    private sealed class SignedIn : ISyncIdentity
    {
        public Task<bool> IsSignedInAsync(CancellationToken ct) => Task.FromResult(true);
    }

    [Fact]
    public async Task A_journaled_folio_signal_is_sent_to_the_cloud_and_leaves_the_journal()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        // The session's transport: its RPC names and the journal's signal routes on the brand's API.
        var rpc = new RpcHttpTransport(name => name switch
        {
            "cash-shift" => cloud.ApiBase + "/cash-shift",
            _ when name.StartsWith("signal:", StringComparison.Ordinal) => cloud.ApiBase + "/signals/" + name["signal:".Length..],
            _ => null,
        }, () => Task.FromResult<string?>("token"), new OpsReceiptHttp(new SessionReceiptAuth(null!), null, null), null, null, null);
        // The runtime keeps its data under the temp folder and sends every "rpc:" target through
        // the transport.
        using var sync = new SyncRuntime("pos", new AppDataLayout(_dir), null!, new SignedIn(), "1", rpc, null, null, null, null,
            [("rpc:", rpc)], null, 6000, null);

        // The signal targets folio f1 with an update at location loc1, and carries one payment of
        // 12.5.
        var held = await sync.Signals.SubmitAsync(new SignalCommand(new SignalTarget.Entity("folio", "f1", "update"), "loc1",
            new JsonObject { ["payments"] = new JsonArray(new JsonObject { ["amount"] = 12.5 }) }));
        Assert.Equal("pending", held.DeliveryStatus);
        Assert.Equal(1, sync.Status.Waiting);

        // One drain sends exactly the one waiting command.
        Assert.Equal(1, await sync.Engine!.DrainOnceAsync());
        var (kind, body) = Assert.Single(cloud.Signals);
        // The cloud receives the command id as opId and f1 as entity.
        Assert.Equal(("folio", held.CommandId, "f1"), (kind, (string?)body["opId"], (string?)body["entity"]));
        Assert.Empty(await sync.Journal!.SnapshotAsync());
    }

    public void Dispose()
    {
        // Pooled SQLite connections keep the database file open, so the pools are cleared before
        // the folder is deleted; a folder still in use is left behind.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
