using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvora.Orders.Pay;

namespace DravaTra.App.Session;

/// <summary>In-memory record of this session's fiscal sale attempts, keyed by opId. Lets an
/// incident be retried on its own location without a sale dialog.</summary>
public sealed partial class FiscalSaleRecorder
{
    /// <summary>
    /// Once the count goes over this, the records with the oldest At are dropped first.
    /// </summary>
    public const int Capacity = 32;                               // bounded — oldest evicted

    private readonly ConcurrentDictionary<string, FiscalSaleRecord> _byOp = new(StringComparer.Ordinal);
    private readonly TimeProvider _time;

    public FiscalSaleRecorder(TimeProvider? time = null) => _time = time ?? TimeProvider.System;

    /// <summary>Decorates the LAN sale call: record the attempted body, forget it on a
    /// success.</summary>
    public Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome>>
        Wrap(Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome>> inner) =>
        async (loc, payload, ct) =>
        {
            // The record is made before sending, so a throw or any refusal leaves it replayable; a location
            // with no register has nothing to replay.
            Remember(loc, payload);
            var outcome = await inner(loc, payload, ct).ConfigureAwait(false);
            if (outcome is LanSaleOutcome.Success || outcome is LanSaleOutcome.Failed f && Garvora.Orders.Signals.PosFiscalChannel.NoRegister(f.Reason))
                Forget(payload);
            return outcome;
        };

    /// <summary>Decorates the hardware-command adapter so a sale attempted on ANOTHER POS is
    /// replayable on its own location. null in → null out.</summary>
    public IHardwareCommands? Wrap(IHardwareCommands? inner) => inner != null ? new Recording(this, inner) : null;

    public void Remember(string locationId, JsonObject payload)
    {
        var opId = OpIdOf(payload);
        // A payload without a string opId is never recorded.
        if (opId == null) return;
        // The copy keeps later edits to the payload out of the record. A repeated opId overwrites
        // its entry and refreshes At.
        _byOp[opId] = new FiscalSaleRecord(locationId, opId, (JsonObject)payload.DeepClone(), _time.GetUtcNow());
        // A concurrent Remember can briefly push the count over Capacity. Each caller trims until
        // it is back under.
        while (_byOp.Count > Capacity)
        {
            var oldest = _byOp.Values.OrderBy(r => r.At).First();
            _byOp.TryRemove(oldest.OpId, out _);
        }
    }

    public void Forget(JsonObject payload) { if (OpIdOf(payload) is { } opId) _byOp.TryRemove(opId, out _); }
    /// <summary>
    /// This lookup is ordinal and case-sensitive, unlike Find.
    /// </summary>
    public void Forget(string opId) => _byOp.TryRemove(opId, out _);

    /// <summary>The attempt behind a receipt id: exact opId, or any sub-step of its order
    /// (<c>ord-x_o</c>, <c>ord-x_r1</c>…); the newest wins.</summary>
    public FiscalSaleRecord? Find(string orderId) => _byOp.Values
        .Where(r => string.Equals(r.OpId, orderId, StringComparison.OrdinalIgnoreCase)
                 || r.OpId.StartsWith(orderId + "_", StringComparison.OrdinalIgnoreCase))
        .OrderByDescending(r => r.At).FirstOrDefault();

    public FiscalSaleRecord? Latest => _byOp.Values.OrderByDescending(r => r.At).FirstOrDefault();

    private static string? OpIdOf(JsonObject payload)
        => payload["opId"] is System.Text.Json.Nodes.JsonValue v
           && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
}
