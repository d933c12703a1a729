using System.Text.Json;
using Garvora.Sync.Autonomy;

namespace Garvora.Sync;

/// <summary>How far an order's unsent change got.</summary>
public enum OrderOverlayState
{
    /// <summary>Waiting in this register's journal.</summary>
    LocalQueued,
    /// <summary>Being sent from this register now.</summary>
    LocalSending,
    /// <summary>Handed to the LAN: other registers of the location see it, the cloud does not yet.</summary>
    LanShared,
    /// <summary>Set aside in the journal; it will not go without a person's decision.</summary>
    Stuck,
}

/// <summary>Changes of orders that the orders feed does not show yet, laid over it.</summary>
public abstract record OrderOverlay
{
    private OrderOverlay() { }

    /// <summary>The unsent change of one order: its state, the journal operations behind it and when the last one was made.</summary>
    public sealed record Patch(string OrderId, OrderOverlayState State, IReadOnlyList<string> OperationIds, long AtMs) : OrderOverlay;

    /// <summary>
    /// The patches of the order commands in <paramref name="records"/> that are still on their
    /// way (pending, deferred or in flight), by order id. A quarantined command counts only with
    /// <paramref name="withQuarantined"/>, and then marks its order <see cref="OrderOverlayState.Stuck"/>.
    /// Of several commands of one order the furthest state wins: stuck, then sending, then queued.
    /// </summary>
    public static IReadOnlyDictionary<string, Patch> Pending(IReadOnlyList<CommandRecord> records, bool withQuarantined = false)
    {
        var map = new Dictionary<string, Patch>(StringComparer.Ordinal);
        foreach (var r in records)
        {
            if (SignalRoutes.Parse(r.Route) != SignalRoutes.Route.Order) continue;
            if (r.State is not (CommandState.Pending or CommandState.InFlight or CommandState.Deferred)) continue;
            var quarantined = r.Quarantine is not null;
            if (quarantined && !withQuarantined) continue;
            if (OrderIdOf(r) is not { } id) continue;
            var state = quarantined ? OrderOverlayState.Stuck
                : r.State == CommandState.InFlight ? OrderOverlayState.LocalSending : OrderOverlayState.LocalQueued;
            var at = Math.Max(r.CreatedAtMs, r.UpdatedAtMs);
            map[id] = map.TryGetValue(id, out var p)
                ? p with { State = Further(p.State, state), OperationIds = [.. p.OperationIds, r.OperationId], AtMs = Math.Max(p.AtMs, at) }
                : new Patch(id, state, [r.OperationId], at);
        }
        return map;
    }

    internal static OrderOverlayState Further(OrderOverlayState a, OrderOverlayState b) => Rank(a) >= Rank(b) ? a : b;

    private static int Rank(OrderOverlayState s) => s switch
    {
        OrderOverlayState.Stuck => 3,
        OrderOverlayState.LocalSending => 2,
        OrderOverlayState.LocalQueued => 1,
        _ => 0,
    };

    /// <summary>The order a command is about: its entity, else the <c>orderId</c> / <c>id</c> of its payload.</summary>
    private static string? OrderIdOf(CommandRecord r)
    {
        if (!string.IsNullOrEmpty(r.Entity)) return r.Entity;
        if (string.IsNullOrWhiteSpace(r.PayloadJson)) return null;
        try
        {
            using var doc = JsonDocument.Parse(r.PayloadJson);
            foreach (var name in new[] { "orderId", "id" })
                if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(name, out var v)
                    && v.ValueKind == JsonValueKind.String && v.GetString() is { Length: > 0 } s)
                    return s;
        }
        catch (JsonException) { }
        return null;
    }
}
