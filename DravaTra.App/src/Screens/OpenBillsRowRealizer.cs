using Garvora.Core.Models;

namespace DravaTra.App.Screens;

// Row virtualization for the open-bills list. The element effects arrive as
// delegates (OpenBillsRowHost). Only rows near the viewport are live. Rows
// outside the window keep only their cached height.
internal sealed class OpenBillsRowRealizer<T> where T : class
{
    /// <summary>
    /// At most this many hidden rows are kept for reuse. Rows dropped beyond that are removed.
    /// </summary>
    public const int PoolMax = 48;

    private readonly Func<OrderSummary, string> _signature;
    private readonly Func<OrderSummary, string> _shape;
    private readonly Func<string, double> _estimate;

    private bool _refresh;
    /// <summary>
    /// Key of the row at the top of the view, and how far the view starts into that row.
    /// </summary>
    private (string Key, double Offset)? _anchor;

    // Built counts factory builds and Bound counts binds. Pooled and
    // LiveCount expose the pool and window state.
    public int Built { get; private set; }
    public int Bound { get; private set; }

    public int Pooled => _pool.Count;

    public int LiveCount => _live.Count;

    /// <summary>
    /// Builds a new dictionary on every call.
    /// </summary>
    public IReadOnlyDictionary<string, T> LiveRows
        => _live.ToDictionary(kv => kv.Key, kv => kv.Value.El, StringComparer.Ordinal);

    private readonly Stack<T> _pool = new();
    private readonly Dictionary<string, double> _heights = new(StringComparer.Ordinal);
    private readonly Dictionary<string, double> _shapes = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Live> _live = new(StringComparer.Ordinal);

    private IReadOnlyList<OrderSummary> _items = Array.Empty<OrderSummary>();
    private string[] _keys = Array.Empty<string>();
    private string[] _shapeOf = Array.Empty<string>();
    private Dictionary<string, int> _index = new(StringComparer.Ordinal);

    /// <summary>
    /// (0, -1) means no rows are realized.
    /// </summary>
    public (int Lo, int Hi) Window { get; private set; } = (0, -1);

    public OpenBillsRowRealizer(
        Func<OrderSummary, string> signature, Func<OrderSummary, string> shape, Func<string, double> estimate)
    {
        _signature = signature;
        _shape = shape;
        _estimate = estimate;
    }

    // Row identity: the upper-cased order id ("" when there is none).
    public static string KeyOf(OrderSummary o) => (o.OrderId ?? "").ToUpperInvariant();

    public int Total => _keys.Length;

    public IReadOnlyList<OrderSummary> Items => _items;

    // Current model behind the item's key, or null when it is no longer present.
    public OrderSummary? Fresh(OrderSummary o)
        => _index.TryGetValue(KeyOf(o), out var i) ? _items[i] : null;

    // Takes the new items and captures a scroll anchor when none is pending.
    // Duplicate keys get a unique suffix.
    public void SetItems(IReadOnlyList<OrderSummary> items, double localOffset)
    {
        // The anchor is captured against the old keys and heights, before they are replaced. An
        // anchor still pending from earlier wins. At offset 0 there is no anchor, so the list
        // stays at the top.
        if (_anchor is null && _keys.Length != 0 && localOffset > 0)
        {
            var first = RowAt(localOffset);
            // For example, offset 350 inside a row whose top is 300 gives an anchor offset of 50.
            _anchor = (_keys[first], localOffset - Top(first));
        }

        _items = items;
        var n = items.Count;
        var keys = new string[n];
        var shapes = new string[n];
        var index = new Dictionary<string, int>(n, StringComparer.Ordinal);
        for (var i = 0; i < n; i++)
        {
            var key = KeyOf(items[i]);
            if (!index.TryAdd(key, i))
            {
                key = key + "\u001F" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                index[key] = i;
            }
            keys[i] = key;
            shapes[i] = _shape(items[i]);
        }
        _keys = keys;
        _shapeOf = shapes;
        _index = index;

        // Prune cached heights of items that are gone once the cache grows large.
        if (_heights.Count > 2 * n + 256)
        {
            foreach (var key in _heights.Keys.Where(k => !index.ContainsKey(k)).ToList())
            {
                _heights.Remove(key);
            }
        }
        // The keys changed, so the tops must be rebuilt and the live rows rechecked against the
        // new models.
        _dirty = true;
        _refresh = true;
    }

    // Makes the next Realize rebind live rows whose signature changed.
    public void Refresh() => _refresh = true;

    // Clears the measured heights, for example after a width change, and
    // keeps the scroll anchor.
    public void ResetHeights(double localOffset)
    {
        if (_anchor is null && _keys.Length != 0 && localOffset > 0)
        {
            var first = RowAt(localOffset);
            _anchor = (_keys[first], localOffset - Top(first));
        }
        _heights.Clear();
        _shapes.Clear();
        _dirty = true;
    }

    // Height of the row itself if it was measured. Otherwise the measured
    // height of its shape, and failing that the estimate.
    public double Height(int i)
        => _heights.TryGetValue(_keys[i], out var h)
            ? h
            : (_shapes.TryGetValue(_shapeOf[i], out var s) ? s : Math.Max(0, _estimate(_shapeOf[i])));

    // Running sum of row heights. It is rebuilt only after a change.
    private double[] _tops = new double[1];

    private bool _dirty = true;

    private void Recompute()
    {
        if (!_dirty)
        {
            return;
        }
        // _tops holds Length + 1 entries, and the last one is the total height. Heights 40, 60, 40
        // give tops 0, 40, 100, 140.
        if (_tops.Length != _keys.Length + 1)
        {
            _tops = new double[_keys.Length + 1];
        }
        var y = 0.0;
        for (var i = 0; i < _keys.Length; i++)
        {
            _tops[i] = y;
            y += Height(i);
        }
        _tops[_keys.Length] = y;
        _dirty = false;
    }

    public double Top(int i)
    {
        Recompute();
        // The clamp lets Top(Length) return the total height.
        return _tops[Math.Clamp(i, 0, _keys.Length)];
    }

    public double TotalHeight { get { Recompute(); return _tops[_keys.Length]; } }

    // Index of the row containing y = largest i with top(i) <= y.
    public int RowAt(double y)
    {
        Recompute();
        if (_keys.Length == 0 || y <= 0)
        {
            return 0;
        }
        int lo = 0, hi = _keys.Length - 1;
        while (lo < hi)
        {
            // The upper middle is used so that lo = mid always advances. With the lower middle, hi
            // = lo + 1 would loop forever. Tops 0, 40, 100 with y = 50 give row 1.
            var mid = (lo + hi + 1) / 2;
            if (_tops[mid] <= y)
            {
                lo = mid;
            }
            else
            {
                hi = mid - 1;
            }
        }
        return lo;
    }

    // Inclusive [first, last] rows overlapping the viewport plus overscan;
    // (0, -1) when empty.
    public (int Lo, int Hi) WindowFor(double offset, double viewport)
    {
        if (_keys.Length == 0)
        {
            return (0, -1);
        }
        var overscan = TakingVirtualMenu.Overscan(viewport);
        var bottom = offset + Math.Max(0, viewport) + overscan;
        // The viewport lies entirely above the panel. The first row is still kept live.
        if (bottom <= 0)
        {
            return (0, 0);
        }
        var lo = RowAt(Math.Max(0, offset - overscan));
        var hi = RowAt(bottom);
        // A last row that starts exactly at the bottom edge is not in view.
        if (hi > lo && Top(hi) >= bottom)
        {
            hi--;
        }
        return (lo, hi);
    }

    public bool NeedsMeasure(double offset, double viewport)
    {
        var (lo, hi) = WindowFor(offset, viewport);
        return lo != Window.Lo || hi != Window.Hi;
    }

    // Live rows with their positions, for Arrange.
    public IEnumerable<(T El, double Top, double Height)> Placed()
    {
        foreach (var (key, live) in _live)
        {
            // Relies on every live key being in _index. Realize evicts keys that are gone before
            // it places anything.
            var i = _index[key];
            yield return (live.El, Top(i), Height(i));
        }
    }

    private void Drop(string key, OpenBillsRowHost<T> host)
    {
        if (!_live.Remove(key, out var live))
        {
            return;
        }
        if (_pool.Count < PoolMax)
        {
            // Hide unbinds the element before it goes to the pool.
            host.Hide(live.El);
            _pool.Push(live.El);
        }
        else
        {
            host.Remove(live.El);
        }
    }

    private Live Make(OrderSummary o, OpenBillsRowHost<T> host)
    {
        T el;
        if (_pool.TryPop(out var pooled))
        {
            el = pooled;
            // A pooled element is shown again before it is bound.
            host.Show(el);
        }
        else
        {
            el = host.Create();
            Built++;
        }

        host.Bind(el, o);
        Bound++;
        // The signature at bind time is kept, so a refresh can tell whether the row needs
        // rebinding.
        return new Live(el, _signature(o));
    }

    // Drops every live row, pinned ones included.
    public void Clear(OpenBillsRowHost<T> host)
    {
        // The keys are copied because Drop changes _live.
        foreach (var key in _live.Keys.ToList())
        {
            Drop(key, host);
        }
        Window = (0, -1);
    }

    // Realizes the rows in the window and measures them. Returns the scroll
    // offset that keeps the anchored row in place, or null when no
    // correction is needed.
    public double? Realize(double localOffset, double viewport, OpenBillsRowHost<T> host)
    {
        // A pending anchor is used once.
        var anchor = _anchor;
        _anchor = null;

        // Without a pending anchor, the row at the current offset is anchored, so height changes
        // above the view do not shift what is shown.
        var allowWindowAnchor = localOffset > 0 && _keys.Length > 0;
        if (anchor is null && allowWindowAnchor)
        {
            var first = RowAt(localOffset);
            anchor = (_keys[first], localOffset - Top(first));
        }

        // An anchor whose item is gone is dropped.
        if (anchor is (var akey, _) && !_index.ContainsKey(akey))
        {
            anchor = null;
        }

        // Evict removed items first.
        foreach (var key in _live.Keys.ToList())
        {
            if (!_index.ContainsKey(key))
            {
                Drop(key, host);
            }
        }

        // Rebind live rows whose signature changed, only when a refresh was requested.
        if (_refresh)
        {
            foreach (var (key, live) in _live)
            {
                var fresh = _items[_index[key]];
                var sig = _signature(fresh);
                if (sig != live.Sig)
                {
                    host.Bind(live.El, fresh);
                    live.Sig = sig;
                    Bound++;
                }
            }
            _refresh = false;
        }

        // The anchored row's current top plus the anchor offset. It is recomputed after each pass,
        // because measuring moves the tops.
        double correctionTarget(double fallback)
        {
            if (anchor is not { Key: var key, Offset: var o } || !_index.TryGetValue(key, out var i))
            {
                return fallback;
            }
            return Top(i) + o;
        }

        var correctionY = correctionTarget(localOffset);
        // Measuring changes heights, which moves the anchor target and therefore the window. The
        // loop repeats until nothing changes, at most 4 times.
        for (var pass = 0; pass < 4; pass++)
        {
            // The window is taken at the corrected offset, so rows are built where the view will
            // end up.
            var (lo, hi) = WindowFor(correctionY, viewport);

            // Rows outside the window are dropped unless pinned.
            foreach (var (key, live) in _live.ToList())
            {
                var i = _index[key];
                if (i >= lo && i <= hi)
                {
                    continue;
                }
                if (!host.Pinned(live.El))
                {
                    Drop(key, host);
                }
            }

            var created = 0;
            for (var i = Math.Max(0, lo); i <= hi; i++)
            {
                if (!_live.ContainsKey(_keys[i]))
                {
                    _live[_keys[i]] = Make(_items[i], host);
                    created++;
                }
            }

            // Measured heights replace the estimate. They are cached per row
            // and per shape.
            var measured = false;
            foreach (var (key, live) in _live)
            {
                var measuredH = host.Measure(live.El);
                // NaN, infinite or negative heights are ignored, and the cached or estimated
                // height stays.
                if (double.IsNaN(measuredH) || double.IsInfinity(measuredH) || measuredH < 0)
                {
                    continue;
                }
                // Differences of 0.01 or less are not treated as changes, so the tops are not
                // rebuilt for rounding noise.
                if (!_heights.TryGetValue(key, out var previous) || Math.Abs(previous - measuredH) > 0.01)
                {
                    _heights[key] = measuredH;
                    measured = true;
                }
                // The shape cache gives unmeasured rows of the same shape this height instead of
                // the estimate.
                var shapeKey = _shapeOf[_index[key]];
                if (!_shapes.TryGetValue(shapeKey, out var previousShape) || Math.Abs(previousShape - measuredH) > 0.01)
                {
                    _shapes[shapeKey] = measuredH;
                }
            }
            if (measured)
            {
                _dirty = true;
            }

            Window = (lo, hi);
            correctionY = correctionTarget(correctionY);

            // Settled: nothing new was built and no height changed.
            if (!measured && created == 0)
            {
                break;
            }
        }

        // A correction is returned only for an anchor that moved by more than 0.5.
        return anchor is not null && Math.Abs(correctionY - localOffset) > 0.5
            ? correctionY
            : null;
    }

    private sealed class Live
    {
        public T El { get; }

        public string Sig { get; set; }

        public Live(T el, string sig)
        {
            El = el;
            Sig = sig;
        }
    }
}
