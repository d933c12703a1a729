namespace Garvora.Sync.Autonomy;

/// <summary>The order overlay of a register that shares its journal over the LAN.</summary>
public static class LanOverlay
{
    /// <summary>
    /// This register's pending order commands (<see cref="OrderOverlay.Pending"/>) with the LAN
    /// journal laid over them. A LAN entry whose origin the feed's snapshot already holds
    /// (<paramref name="included"/>) adds nothing. An entry of this register (<paramref name="selfOrigin"/>)
    /// marks its own queued command shared on the LAN; an entry of another register adds its order
    /// as shared, unless this register's own patch of that order is further along.
    /// </summary>
    public static IReadOnlyDictionary<string, OrderOverlay.Patch> Patches(IReadOnlyList<CommandRecord> own,
        IReadOnlyList<LanEntry> entries, string selfOrigin, IReadOnlySet<string>? included)
    {
        var map = new Dictionary<string, OrderOverlay.Patch>(OrderOverlay.Pending(own), StringComparer.Ordinal);
        foreach (var e in entries)
        {
            if (string.IsNullOrEmpty(e.OrderId) || included?.Contains(e.Origin) == true) continue;
            var self = string.Equals(e.Origin, selfOrigin, StringComparison.Ordinal);
            if (map.TryGetValue(e.OrderId, out var p))
            {
                var state = p.State == OrderOverlayState.LocalQueued && (self || p.OperationIds.Contains(e.OperationId))
                    ? OrderOverlayState.LanShared
                    : p.State;
                var ops = p.OperationIds.Contains(e.OperationId) ? p.OperationIds : [.. p.OperationIds, e.OperationId];
                map[e.OrderId] = p with { State = state, OperationIds = ops, AtMs = Math.Max(p.AtMs, e.AtMs) };
            }
            else if (!self)
            {
                map[e.OrderId] = new OrderOverlay.Patch(e.OrderId, OrderOverlayState.LanShared, [e.OperationId], e.AtMs);
            }
        }
        return map;
    }
}
