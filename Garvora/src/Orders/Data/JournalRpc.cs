/*
 * Appends one command to the sync journal, then polls until something settles it. Each pass drains
 * the engine once, looks for a reply under the operation id, and reads that id's journal row. A
 * reply, a missing row, or a failed or uncertain row ends the call. Otherwise the pause doubles
 * from 100 to 800 ms until the wait runs out, and the command is reported queued.
 */
using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync;

namespace Garvora.Orders.Data;

/// <summary>
/// Writes a command for one cloud RPC (<c>rpc:{name}</c>) into the sync journal and sends it at once: the answer
/// comes back within the wait, or the command stays queued and the journal delivers it later.
/// </summary>
internal sealed class JournalRpc(string route, Func<SyncEngine?> engine, Func<string, string?> takeResponse, int waitMs, ICoreLog? log)
{
    public async Task<JournalRpcResult> SendAsync(string type, string? entity, JsonObject payload, bool financial, CancellationToken ct)
    {
        if (engine() is not { } e) return new JournalRpcResult.NoJournal();
        var opId = ShiftJournal.Ids();
        await e.Journal.AppendAsync(type, route, payload.ToJsonString(), entity, financial, opId, ct).ConfigureAwait(false);
        // A negative wait is clamped to zero, so the loop makes one pass and then returns Queued.
        var deadline = Environment.TickCount64 + Math.Max(0, waitMs);
        for (var pause = 100; ; pause = Math.Min(pause * 2, 800))
        {
            // A failed drain is only logged, so the row's state is still checked on this pass.
            try { await e.DrainOnceAsync(ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is IOException or InvalidOperationException)
            {
                log?.Write(CoreLogLevel.Warn, "journal", route + " " + opId + ": send pass failed", ex);
            }
            if (takeResponse(opId) is { } reply) return new JournalRpcResult.Delivered(opId, reply);
            var row = (await e.Journal.SnapshotAsync(ct).ConfigureAwait(false)).FirstOrDefault(r => r.OperationId == opId);
            switch (row?.State)
            {
                // If no row is left for the id and no reply was taken, the command counts as
                // delivered with no answer.
                case null: return new JournalRpcResult.Delivered(opId, null);
                case CommandState.Failed: return new JournalRpcResult.Refused(opId, row.Code, row.ReceiptJson);
                case CommandState.Uncertain: return new JournalRpcResult.Uncertain(opId);
            }
            var left = deadline - Environment.TickCount64;
            if (left <= 0) return new JournalRpcResult.Queued(opId);
            // The pause is cut to the time left: with 150 ms left and a 400 ms pause, it waits 150
            // ms.
            await Task.Delay((int)Math.Min(pause, left), ct).ConfigureAwait(false);
        }
    }
}
