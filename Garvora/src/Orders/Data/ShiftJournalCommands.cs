using System.Text.Json.Nodes;

namespace Garvora.Orders.Data;

/// <summary>
/// The order controller's port to shift commands: <c>shift.open</c>, <c>shift.close</c> and
/// <c>shift.cash</c> movements go through the journal as money commands, anything else as a plain one.
/// </summary>
public sealed class ShiftJournalCommands(ShiftJournal journal)
{
    public Task<JournalRpcResult> OpenAsync(string shiftId, JsonObject payload, CancellationToken ct) =>
        journal.SendAsync("shift.open", shiftId, payload, true, ct);

    public Task<JournalRpcResult> CloseAsync(string shiftId, JsonObject payload, CancellationToken ct) =>
        journal.SendAsync("shift.close", shiftId, payload, true, ct);

    /// <summary>A cash movement in or out of the drawer (<c>amount</c> signed in the payload).</summary>
    public Task<JournalRpcResult> CashAsync(string shiftId, JsonObject payload, CancellationToken ct) =>
        journal.SendAsync("shift.cash", shiftId, payload, true, ct);
}
