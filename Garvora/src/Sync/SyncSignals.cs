using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Signal;

namespace Garvora.Sync;

/// <summary>
/// Order signals (route <c>signal:order</c>) and other records' signals (<c>signal:{kind}</c>) written through the journal, so they survive being
/// offline. Payments among them are also handed to <see cref="OnPayment"/> (the shift ledger), and
/// every journaled signal, with its journal row, to <see cref="OnJournaled"/> before the submit returns.
/// </summary>
public sealed class SyncSignals(Func<CommandJournal?> journal) : ISignalCommandSink
{
    public Action<string, JsonObject>? OnPayment { get; set; }

    public Action<SignalCommand, CommandRecord>? OnJournaled { get; set; }

    public async Task<SignalResult> SubmitAsync(SignalCommand command, CancellationToken ct = default)
    {
        if (journal() is not { } j) return new SignalResult(false, "failed", null, "no_journal");
        if (command.Target is SignalTarget.Entity e)
        {
            var entity = new JsonObject { ["locationId"] = command.LocationId, ["id"] = e.EntityId, ["action"] = e.Action, ["payload"] = command.Payload.DeepClone() };
            var written = await j.AppendAsync(e.Kind + "." + e.Action, "signal:" + e.Kind, entity.ToJsonString(), e.EntityId, false, null, ct).ConfigureAwait(false);
            OnJournaled?.Invoke(command, written);
            return new SignalResult(true, "pending", written.OperationId, null, DateTimeOffset.FromUnixTimeMilliseconds(written.CreatedAtMs));
        }
        var (orderId, action) = command.Target is SignalTarget.Order o ? (o.OrderId, o.Action) : ("", "");
        var body = new JsonObject { ["locationId"] = command.LocationId, ["orderId"] = orderId, ["action"] = action, ["payload"] = command.Payload.DeepClone() };
        var financial = action is "pay" or "payment" or "refund";
        var rec = await j.AppendAsync("order." + action, "signal:order", body.ToJsonString(), orderId, financial, null, ct).ConfigureAwait(false);
        if (financial) OnPayment?.Invoke(orderId, command.Payload);
        OnJournaled?.Invoke(command, rec);
        return new SignalResult(true, "pending", rec.OperationId, null, DateTimeOffset.FromUnixTimeMilliseconds(rec.CreatedAtMs));
    }
}
