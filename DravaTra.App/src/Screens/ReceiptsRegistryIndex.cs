namespace DravaTra.App.Screens;

/// <summary>Per-list registry snapshot — refund classification precomputed once.
/// Every row then reads the cached state instead of re-scanning the list; the
/// index is built over whatever is actually drawn. `Source` identity is the
/// staleness check; `Fresh()` maps a drawn receipt to the snapshot instance
/// with the same id, so handlers read current values.</summary>
internal sealed class ReceiptsRegistryIndex {
    /// <summary>
    /// Shared instance over an empty list. Every lookup misses, so Fresh returns its argument and
    /// StateOf computes its state without caching it.
    /// </summary>
    public static ReceiptsRegistryIndex Empty { get; } = new([]);

    private readonly System.Collections.Generic.Dictionary<string, DravaTra.Money.Receipt> _byId;
    private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DravaTra.Money.Receipt>> _refundsOf;
    private readonly System.Collections.Generic.Dictionary<string, DravaTra.Money.RefundState> _state = new(System.StringComparer.Ordinal);

    public ReceiptsRegistryIndex(System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> receipts) {
        Source = receipts;
        _byId = new System.Collections.Generic.Dictionary<string, DravaTra.Money.Receipt>(receipts.Count, System.StringComparer.Ordinal);
        _refundsOf = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DravaTra.Money.Receipt>>(System.StringComparer.Ordinal);
        foreach (var r in receipts) {
            // The first receipt with a given id wins. Later duplicates are not indexed, so Fresh
            // maps them to that first instance.
            _ = _byId.TryAdd(r.Id, r);
            if (r.Type == "refund") {
                var origReceiptId = r.OriginalReceiptId;
                if (origReceiptId is not null) {
                    // Refunds without an OriginalReceiptId are linked to no sale and never count
                    // toward any sale's state.
                    if (!_refundsOf.TryGetValue(origReceiptId, out var list)) _refundsOf[origReceiptId] = list = [];
                    list.Add(r);
                }
            }
        }
    }

    /// <summary>The receipts this index was built over (identity = snapshot stamp).</summary>
    public System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> Source { get; }

    /// <summary>The fresh snapshot receipt behind a drawn one (by id), or the instance itself. Bound rows read this inside every handler.</summary>
    public DravaTra.Money.Receipt Fresh(DravaTra.Money.Receipt r) => _byId.TryGetValue(r.Id, out var f) ? f : r;

    /// <summary>The refund children of a sale, by stored link; empty when there are none.</summary>
    public System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> RefundsOf(string saleId) =>
        _refundsOf.TryGetValue(saleId, out var list) ? list : [];

    /// <summary>Refund classification <see cref="DravaTra.Money.ReceiptsMath.RefundStateOf"/> would produce, computed once. Sales only; refunds/cancellations carry none.</summary>
    public DravaTra.Money.RefundState? StateOf(DravaTra.Money.Receipt r) {
        if (r.Type != "sale") return null;
        // Caching applies only to the exact instance held for this id. A duplicate or older
        // instance with the same id has its state computed every time and never written into the
        // cache that the indexed instance reads.
        var viaIndex = _byId.TryGetValue(r.Id, out var indexed) && ReferenceEquals(indexed, r);
        if (viaIndex && _state.TryGetValue(r.Id, out var cached)) return cached;
        var state = DravaTra.Money.ReceiptsMath.RefundStateOf(r, RefundsOf(r.Id));
        if (viaIndex) _state[r.Id] = state;
        return state;
    }
}
