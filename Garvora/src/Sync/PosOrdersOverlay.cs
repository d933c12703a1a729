namespace Garvora.Sync;

/// <summary>The overlay the orders monitor lays over its feed.</summary>
public static class PosOrdersOverlay
{
    /// <summary>
    /// Each order's mark from the patches: the orders whose changes have not reached the feed,
    /// by id in ordinal order, with the state to show (queued, sending, shared on the LAN, stuck).
    /// </summary>
    public static IReadOnlyDictionary<string, OrderOverlayState> Overlay(IReadOnlyDictionary<string, OrderOverlay.Patch> patches)
    {
        var marks = new SortedDictionary<string, OrderOverlayState>(StringComparer.Ordinal);
        foreach (var (id, patch) in patches)
            if (!string.IsNullOrEmpty(id) && patch.OperationIds.Count > 0)
                marks[id] = patch.State;
        return marks;
    }
}
