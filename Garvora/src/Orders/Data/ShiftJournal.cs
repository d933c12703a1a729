using System.Text.Json.Nodes;
using Garvora.Core.Support;
using Garvora.Sync;

namespace Garvora.Orders.Data;

/// <summary>
/// Cash-shift commands (open, close, cash in and out) through the device's sync journal to the cloud's
/// <c>{ApiBase}/cash-shift</c> RPC: written locally first so a shift survives being offline or a crash, then sent.
/// </summary>
public sealed class ShiftJournal(Func<SyncEngine?> engine, Func<string, string?> takeResponse, int waitMs, ICoreLog? log)
{
    public const string Route = "rpc:cash-shift";

    private readonly JournalRpc _rpc = new(Route, engine, takeResponse, waitMs, log);

    /// <summary>New operation and request ids: time-ordered, 32 hex characters.</summary>
    public static Func<string> Ids { get; } = () => Guid.CreateVersion7().ToString("N");

    /// <summary>Sends one shift command for <paramref name="shiftId"/>; a command that moves cash is a money command.</summary>
    public Task<JournalRpcResult> SendAsync(string type, string? shiftId, JsonObject payload, bool moneyMoves, CancellationToken ct) =>
        _rpc.SendAsync(type, shiftId, payload, moneyMoves, ct);
}
