using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync;

namespace Garvora.Orders.Data;

/// <summary>Receipt commands (record, refund, void) through the sync journal to the cloud's <c>{ApiBase}/receipts</c> RPC.</summary>
public sealed class ReceiptsJournal(Func<SyncEngine?> engine, Func<string, string?> takeResponse, int waitMs, ICoreLog? log)
{
    public const string Route = "rpc:receipts";

    private readonly JournalRpc _rpc = new(Route, engine, takeResponse, waitMs, log);

    /// <summary>Sends one receipt command for the receipt <paramref name="receiptId"/>; receipts move money.</summary>
    public Task<JournalRpcResult> SendAsync(string type, string? receiptId, JsonObject payload, CancellationToken ct) =>
        _rpc.SendAsync(type, receiptId, payload, true, ct);
}
