using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Screens;

/// <summary>Per-view seam onto the owner's row element of type <typeparamref name="T"/>.
/// The realizer knows no concrete UI type — it builds through
/// <c>Create</c>, binds a receipt, hides/shows a pooled element, removes one from
/// the canvas, and reads a measured height. A row for which <c>Pinned</c> is true
/// is never detached, even when it is outside the window.</summary>
internal sealed class ReceiptsRowHost<T> where T : class {
    public required System.Func<T> Create { get; init; }
    public required System.Action<T, DravaTra.Money.Receipt> Bind { get; init; }
    public required System.Action<T> Hide { get; init; }
    public required System.Action<T> Show { get; init; }
    public required System.Action<T> Remove { get; init; }
    public required System.Func<T, double> Measure { get; init; }
    public required System.Func<T, bool> Pinned { get; init; }
}

/// <summary>Windowed row owner shared by the receipts lists.
///
/// Which rows exist is computed, never stored. Given the laid-out prefix it maps
/// an offset to a window <c>[first..last]</c> (with overscan above and below —
/// see <see cref="TakingVirtualMenu.Overscan"/>); every built row sits in that
/// window unless pinned, every row outside it is detached, and a row inside it
/// that was never built is built now. A wheel tick, a restyle, a selection and a
/// content change all go through the same <see cref="Realize"/> pass.
///
/// Rows are keyed by receipt id — stable across rebuilds. Heights are remembered
/// per id and summed into the prefix, so rows off-window cost nothing. Detached
/// rows return to a recycle pool.</summary>
internal sealed class ReceiptsRowRealizer<T> where T : class {
    /// <summary>Bound on detached-and-idle rows held for reuse. Past it a detached row is removed outright, so the pool cannot outgrow the window by much.</summary>
    public const int PoolMax = 64;

    /// <summary>Maximum number of settle passes in one <see cref="Realize"/>.</summary>
    private const int SettleBound = 4;

    /// <summary>Offset change below which the anchored position counts as held.</summary>
    private const double HoldTolerance = 0.5;

    /// <summary>Rows built since construction.</summary>
    public int Built { get; private set; }

    /// <summary>Rows bound to a receipt since construction. A rebind rewrites one row in place; it is not a rebuild.</summary>
    public int Bound { get; private set; }

    /// <summary>Detached rows awaiting reuse. Bounded by <see cref="PoolMax"/>.</summary>
    public int Pooled => _pool.Count;

    /// <summary>Rows currently on the canvas.</summary>
    public int LiveCount => _live.Count;

    /// <summary>The live rows on the canvas. The instances are owned and reused by this class — hold one only briefly, never across an <see cref="Refresh"/> or a window move, either of which may detach or rebind it.</summary>
    public System.Collections.Generic.IReadOnlyDictionary<string, T> LiveRows =>
        _live.ToDictionary(kv => kv.Key, kv => kv.Value.El, System.StringComparer.Ordinal);

    /// <summary>First..last currently built, inclusive; empty when <c>first &gt; last</c> (the state before anything was realized).</summary>
    public (int First, int Last) Window { get; private set; } = (0, -1);

    public ReceiptsRowRealizer(
        System.Func<DravaTra.Money.Receipt, string> signature,
        System.Func<DravaTra.Money.Receipt, string> shape,
        System.Func<string, double> estimate
    ) {
        _signature = signature;
        _shape = shape;
        _estimate = estimate;
    }

    private readonly System.Func<DravaTra.Money.Receipt, string> _signature;
    private readonly System.Func<DravaTra.Money.Receipt, string> _shape;
    private readonly System.Func<string, double> _estimate;

    private readonly System.Collections.Generic.Stack<T> _pool = new();

    /// <summary>Receipt id -> element + the signature its bindings were last applied for, so a rebind happens only when the signature changes.</summary>
    private readonly System.Collections.Generic.Dictionary<string, Live> _live = new(System.StringComparer.Ordinal);

    /// <summary>Row key (receipt id, with an index suffix for duplicates) -> last measured row height.</summary>
    private readonly System.Collections.Generic.Dictionary<string, double> _heights = new(System.StringComparer.Ordinal);

    /// <summary>Row kind -> last measured height. Consulted only for rows never measured.</summary>
    private readonly System.Collections.Generic.Dictionary<string, double> _shapes = new(System.StringComparer.Ordinal);

    private System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> _items = [];
    private string[] _keys = [];
    private string[] _shapeOf = [];
    private System.Collections.Generic.Dictionary<string, int> _index = new(System.StringComparer.Ordinal);

    private double[] _tops = new double[1];
    private bool _dirty = true;
    private bool _refresh;

    private (string Key, double Within)? _anchor;

    public int IndexOf(string key) => _index.TryGetValue(key, out var i) ? i : -1;

    public int Total => _keys.Length;

    public System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> Items => _items;

    /// <summary>Replaces the rows the prefix is computed over. <paramref name="localOffset"/> is the scroll position before the change; the row under it is anchored first, through the old prefix, so the next <see cref="Realize"/> keeps it in place.</summary>
    public void SetItems(System.Collections.Generic.IReadOnlyList<DravaTra.Money.Receipt> items, double localOffset) {
        // At offset 0, or over an empty old list, nothing is anchored and the list stays at its
        // top.
        if (_keys.Length != 0 && localOffset > 0) {
            var row = RowAt(localOffset);
            // Taken through the old keys and prefix before they are replaced below, so the anchor
            // names the row the user actually saw.
            _anchor = (_keys[row], localOffset - Top(row));
        }

        _items = items;
        var n = items.Count;
        var keys = new string[n];
        var shapes = new string[n];
        var index = new System.Collections.Generic.Dictionary<string, int>(n, System.StringComparer.Ordinal);
        for (var i = 0; i < n; i++) {
            // A repeated id gets an index suffix so no row is lost and each keeps its own height.
            var key = items[i].Id;
            if (!index.TryAdd(key, i)) {
                // Ids a, b, a give keys "a", "b" and "a" + separator + "2", so the third row keeps
                // its own height entry.
                key = key + "\u001F" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                index[key] = i;
            }
            keys[i] = key;
            shapes[i] = _shape(items[i]);
        }
        _keys = keys;
        _shapeOf = shapes;
        _index = index;
        // Pruning runs only past 2n + 256 entries, which spares a scan on every call. With 100
        // rows that means more than 456 remembered heights.
        if (_heights.Count > 2 * n + 256) {
            // Rows this list no longer names would otherwise pin their heights forever.
            foreach (var k in _heights.Keys.Where(k => !index.ContainsKey(k)).ToList()) _heights.Remove(k);
        }
        _dirty = true;
        // The next Realize compares signatures and rebinds live rows whose receipt changed.
        _refresh = true;
    }

    /// <summary>One or more built rows' texts changed in place with the same count; their bindings may be stale.</summary>
    public void Refresh() => _refresh = true;

    /// <summary>A resize changed the wrap width, so the remembered heights are forgotten and the next pass measures again. Anchors first, as <see cref="SetItems"/> does, unless an anchor is already pending.</summary>
    public void ResetHeights(double localOffset) {
        // An anchor already pending from SetItems is kept. It was taken through the prefix that
        // was on screen, and the current one may not match it.
        if (_anchor is null && _keys.Length != 0 && localOffset > 0) {
            var row = RowAt(localOffset);
            _anchor = (_keys[row], localOffset - Top(row));
        }
        _heights.Clear();
        // Kind memory goes too, so unmeasured rows fall back to the estimate.
        _shapes.Clear();
        _dirty = true;
    }

    /// <summary>
    /// Lookup order is the measured height of this key, then the last measured height of this row
    /// kind, then the estimate clamped to at least 0.
    /// </summary>
    public double Height(int i) => _heights.TryGetValue(_keys[i], out var h) ? h
                                 : _shapes.TryGetValue(_shapeOf[i], out var t) ? t
                                 : System.Math.Max(0, _estimate(_shapeOf[i]));

    private void Recompute() {
        if (!_dirty) return;
        // _tops holds n + 1 entries, and the last one is the total height. Heights 20 and 30 give
        // tops [0, 20, 50].
        if (_tops.Length != _keys.Length + 1) _tops = new double[_keys.Length + 1];
        var y = 0.0;
        for (var i = 0; i < _keys.Length; i++) {
            _tops[i] = y;
            y += Height(i);
        }
        _tops[_keys.Length] = y;
        _dirty = false;
    }

    public double Top(int i) {
        Recompute();
        // The clamp maps an index of n to the total height and a negative index to 0.
        return _tops[System.Math.Clamp(i, 0, _keys.Length)];
    }

    public double TotalHeight {
        get {
            Recompute();
            return _tops[_keys.Length];
        }
    }

    /// <summary>The row whose span contains <paramref name="y"/>; at a boundary the row starting there wins.</summary>
    public int RowAt(double y) {
        Recompute();
        // An empty list also yields 0, so callers must check the count before indexing _keys.
        if (_keys.Length == 0 || y <= 0) return 0;
        var lo = 0;
        var hi = _keys.Length - 1;
        while (lo < hi) {
            // Rounding mid up guarantees progress when lo = mid. With tops [0, 20, 50], y = 20
            // gives row 1.
            var mid = (lo + hi + 1) / 2;
            // A row starting exactly at `y` owns it.
            if (_tops[mid] <= y) lo = mid;
            else hi = mid - 1;
        }
        return lo;
    }

    /// <summary>The window at <paramref name="offset"/> for a viewport of the given height.</summary>
    public (int First, int Last) WindowFor(double offset, double viewport) {
        if (_keys.Length == 0)
            return (0, -1);
        var overscan = TakingVirtualMenu.Overscan(viewport);
        var bottom = offset + System.Math.Max(0, viewport) + overscan;
        // Only a negative offset beyond the overscan gets here. The window is then just row 0.
        if (bottom <= 0) return (0, 0);
        var first = RowAt(System.Math.Max(0, offset - overscan));
        var last = RowAt(bottom);
        // A last row that starts exactly at or below the bottom edge would be entirely off-window,
        // so it is excluded.
        if (last > first && Top(last) >= bottom) last--;
        return (first, last);
    }

    /// <summary>True when the window at <paramref name="offset"/> differs from the laid-out one.</summary>
    public bool NeedsMeasure(double offset, double viewport) {
        var w = WindowFor(offset, viewport);
        return w.First != Window.First || w.Last != Window.Last;
    }

    /// <summary>Every live row with its prefix offset and height.</summary>
    public System.Collections.Generic.IEnumerable<(T El, double Top, double Height)> Placed() {
        foreach (var (key, live) in _live) {
            // Relies on every live key being in _index, which Realize ensures by dropping rows
            // missing from the list.
            var i = _index[key];
            yield return (live.El, Top(i), Height(i));
        }
    }

    private void Drop(string key, ReceiptsRowHost<T> host) {
        if (!_live.Remove(key, out var live)) return;
        // A pooled row is only hidden so it can be shown again cheaply. Past PoolMax the element
        // leaves the canvas for good.
        if (_pool.Count < PoolMax) {
            host.Hide(live.El);
            _pool.Push(live.El);
        }
        else host.Remove(live.El);
    }

    private Live Make(DravaTra.Money.Receipt r, ReceiptsRowHost<T> host) {
        T el;
        if (_pool.TryPop(out var pooled)) {
            el = pooled;
            host.Show(el);
        }
        else {
            el = host.Create();
            Built++;
        }
        host.Bind(el, r);
        Bound++;
        // The signature bound now is what a later refresh compares against to skip an unchanged
        // rebind.
        return new Live(el, _signature(r));
    }

    /// <summary>One pass: detach what left the window, build what entered it, re-read every built height, and re-map the window over the new heights. It repeats until no height changes and nothing is built, at most <see cref="SettleBound"/> times, so an arrange pass always terminates. Returns the offset to write back so the anchored row stays under the viewport (null when it held).</summary>
    public double? Realize(double localOffset, double viewport, ReceiptsRowHost<T> host) {
        var anchor = _anchor;
        _anchor = null;
        // With no pending anchor, the row under the current offset is anchored. Height changes
        // above it during settling then leave the content in view where it was.
        if (anchor is null && localOffset > 0 && _keys.Length != 0) {
            var row = RowAt(localOffset);
            anchor = (_keys[row], localOffset - Top(row));
        }
        // If the anchored row left the list, the raw offset is used instead.
        if (anchor is { } a0 && !_index.ContainsKey(a0.Key)) anchor = null;

        // Removed rows go first, because the rebind loop below looks every live key up in _index
        // and _items.
        foreach (var key in _live.Keys.ToList()) {
            if (!_index.ContainsKey(key)) Drop(key, host);
        }

        if (_refresh) {
            // Only rows whose signature changed are rebound in place. Others keep their bindings
            // and their elements.
            foreach (var (key, live) in _live) {
                var r = _items[_index[key]];
                var sig = _signature(r);
                if (sig == live.Sig) continue;
                host.Bind(live.El, r);
                live.Sig = sig;
                Bound++;
            }
            _refresh = false;
        }

        // The offset is re-derived from the anchor through the current prefix, which may differ
        // from the one it was taken with.
        var offset = EffectiveOffset(localOffset);

        for (var pass = 0; pass < SettleBound; pass++) {
            var target = WindowFor(offset, viewport);

            // Detach first, then build, so freed rows can be reused from the pool.
            foreach (var kv in _live.ToList()) {
                // A pinned row stays live off-window, so it is still measured and placed.
                if (_index[kv.Key] < target.First || _index[kv.Key] > target.Last) {
                    // A pinned row stays even when it is off-window.
                    if (!host.Pinned(kv.Value.El))
                        Drop(kv.Key, host);
                }
            }

            var built = 0;
            for (var i = System.Math.Max(0, target.First); i <= target.Last; i++) {
                if (_live.ContainsKey(_keys[i])) continue;
                _live[_keys[i]] = Make(_items[i], host);
                built++;
            }

            var grew = false;
            foreach (var (key, live) in _live) {
                var h = host.Measure(live.El);
                // An invalid measurement is ignored and the previous height stays.
                if (double.IsNaN(h) || double.IsInfinity(h) || h < 0) continue;
                // The 0.01 tolerance keeps layout rounding from forcing another pass.
                if (!_heights.TryGetValue(key, out var prev) || System.Math.Abs(prev - h) > 0.01) {
                    _heights[key] = h;
                    grew = true;
                }
                // Kind-level memory, the estimate for rows of this kind never measured.
                var sh = _shapeOf[_index[key]];
                // The last measured height per kind becomes the estimate for unmeasured rows of
                // that kind.
                if (!_shapes.TryGetValue(sh, out var shp) || System.Math.Abs(shp - h) > 0.01) _shapes[sh] = h;
            }
            if (grew) _dirty = true;
            Window = target;

            // Re-derived after the new heights, so the next pass windows around the anchored row's
            // new top.
            offset = EffectiveOffset(offset);

            // Settled when no height changed and no row was built. Otherwise up to SettleBound
            // passes run.
            if (!grew && built == 0) break;
        }

        // A value is returned only for an anchored row that moved more than HoldTolerance. With an
        // input of 100 and the anchored row's new position at 130, the result is 130.
        return anchor is { } a && System.Math.Abs(offset - localOffset) > HoldTolerance ? offset : null;

        double EffectiveOffset(double fallback) {
            if (anchor is not { } a) return fallback;
            if (!_index.TryGetValue(a.Key, out var i)) return fallback;
            // Within is the distance from the anchored row's top to the viewport top.
            return Top(i) + a.Within;
        }
    }

    private sealed class Live(T el, string sig) {
        public T El { get; } = el;
        public string Sig { get; set; } = sig;
    }
}
