using System;
using System.Collections.Generic;
using System.Linq;

namespace DravaTra.App.Screens;

// A display-order row of the virtualized menu: nav tiles or one nav row, a
// group header, a run of tile-mode tiles (1..columns), or a run of list-mode
// items (1..columns wide).
internal readonly record struct VirtualRow(
    VirtualRowKind Kind,
    int Section,
    int Start,
    int Count,
    string Shape);

internal sealed record VirtualSection(
    int Count,
    bool Header,
    Func<int, int> ItemShape);

// Pure arithmetic for the windowed menu. The display order is the rendering
// order: nav rows first, then each section with its optional header. An
// item's shape is a set of flag bits; bit0 marks a muted tile.
internal static class TakingVirtualMenu
{
    public const int DefaultThreshold = 120;
    public const double OverscanShare = 0.5;
    public const double MinOverscan = 240d;

    // Set DRAVATRA_MENU_VIRTUAL_FROM to a non-negative count to override
    // the item count above which the menu is virtualized.
    public static int Threshold { get; } =
        int.TryParse(
            Environment.GetEnvironmentVariable("DRAVATRA_MENU_VIRTUAL_FROM"),
            out var raw) && raw >= 0
            ? raw
            : DefaultThreshold;

    /// <summary>
    /// Strictly greater: a count equal to Threshold stays unvirtualized; Threshold 0 virtualizes
    /// any nonempty menu.
    /// </summary>
    public static bool ShouldVirtualize(int itemCount) => itemCount > Threshold;

    /// <summary>
    /// Viewport 600 gives max(240, 300) = 300; viewport 400 gives the floor of 240.
    /// </summary>
    public static double Overscan(double viewport) =>
        Math.Max(MinOverscan, viewport * OverscanShare);

    // The uniform tile grid's W (the panel only virtualizes a uniform-W grid).
    public static int Columns(double width, double cell)
    {
        if (cell <= 0 || double.IsNaN(width) || double.IsInfinity(width) || width <= 0)
            return 1;
        // The 0.01 slack keeps rounding from losing a column: width 299.995 with cell 100 gives
        // 300.005 / 100, so 3 columns rather than 2.
        return Math.Max(1, (int)Math.Floor((width + 0.01) / cell));
    }

    // Lays the whole display order out as rows: nav first (in sets of the
    // tiles-per-row in tile mode, one per row otherwise), then each section —
    // header row when present, then the run of items/tiles sliced by
    // `columns` (list mode is 1 wide when `columns` is 1).
    public static IReadOnlyList<VirtualRow> Plan(
        int navCount,
        IReadOnlyList<VirtualSection> sections,
        bool tiles,
        int columns)
    {
        columns = Math.Max(1, columns);
        var plan = new List<VirtualRow>();
        if (navCount > 0)
        {
            if (tiles)
            {
                for (var i = 0; i < navCount; i += columns)
                    plan.Add(new VirtualRow(VirtualRowKind.Nav, -1, i,
                        Math.Min(columns, navCount - i), "nav-tiles"));
            }
            else
            {
                for (var i = 0; i < navCount; i++)
                    plan.Add(new VirtualRow(VirtualRowKind.Nav, -1, i, 1, "nav-row"));
            }
        }
        for (var s = 0; s < sections.Count; s++)
        {
            var section = sections[s];
            if (section.Header)
                plan.Add(new VirtualRow(VirtualRowKind.Header, s, 0, 0, "header"));
            if (tiles)
            {
                for (var i = 0; i < section.Count; i += columns)
                {
                    var n = Math.Min(columns, section.Count - i);
                    var muted = false;
                    // One muted tile marks the whole row "tiles-off", so its height estimate is
                    // kept apart from unmuted rows.
                    for (var k = i; k < i + n && !muted; k++)
                        muted = (section.ItemShape(k) & 1) != 0;
                    plan.Add(new VirtualRow(VirtualRowKind.Tiles, s, i, n,
                        muted ? "tiles-off" : "tiles"));
                }
            }
            else if (columns > 1)
            {
                // A cell's shape is every member's flags OR'd.
                for (var i = 0; i < section.Count; i += columns)
                {
                    var n = Math.Min(columns, section.Count - i);
                    var shape = 0;
                    // Flags 1 and 2 in a 3-wide row give the shape "items3-3".
                    for (var k = i; k < i + n; k++) shape |= section.ItemShape(k);
                    plan.Add(new VirtualRow(VirtualRowKind.Item, s, i, n,
                        $"items{columns}-{shape}"));
                }
            }
            else
            {
                for (var i = 0; i < section.Count; i++)
                    plan.Add(new VirtualRow(VirtualRowKind.Item, s, i, 1,
                        "item-" + section.ItemShape(i)));
            }
        }
        return plan;
    }

    // The nearest surviving row for a pre-refill row: the section's header,
    // or the row of the same kind and section that holds its start, else the
    // last row.
    public static int RowOf(IReadOnlyList<VirtualRow> rows, VirtualRow old)
    {
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            if (row.Kind != old.Kind || row.Section != old.Section) continue;
            if (row.Kind == VirtualRowKind.Header) return i;
            // Max(1, Count) lets a zero-count row still match its own start.
            if (old.Start >= row.Start && old.Start < row.Start + Math.Max(1, row.Count))
                return i;
        }
        // With no match the last row is used; an empty plan gives 0.
        return Math.Max(0, rows.Count - 1);
    }

    // Realization diff: the rows to materialize (ascending) and the live
    // rows to drop (ascending), skipping anything the caller pins.
    public static (List<int> Realize, List<int> Release) Diff(
        IEnumerable<int> live,
        int first,
        int last,
        Func<int, bool> pinned)
    {
        var liveSet = new HashSet<int>(live);
        var release = new List<int>();
        foreach (var i in liveSet)
            if ((i < first || i > last) && !pinned(i)) release.Add(i);
        var realize = new List<int>();
        // A negative first never yields negative indices.
        for (var i = Math.Max(0, first); i <= last; i++)
            if (!liveSet.Contains(i)) realize.Add(i);
        // HashSet order is unspecified, so release is sorted; realize is ascending by
        // construction.
        release.Sort();
        return (realize, release);
    }
}

// The windowed menu's pure spatial model: one height per row of the plan
// (measured rows contribute their actual extent, unmeasured rows the shared
// shape estimate or the fallback), with a binary-searchable prefix-sum
// rollup. The rollup is lazy — measure updates just mark it dirty, and the
// next query pays the O(n) recompute once.
internal sealed class VirtualMenuLayout
{
    private readonly IReadOnlyList<VirtualRow> _rows;
    private readonly Dictionary<string, double> _shapes;
    private readonly Func<VirtualRow, double> _fallback;
    private readonly double[] _measured;
    private double[] _tops = [];
    private bool _dirty = true;

    public VirtualMenuLayout(
        IReadOnlyList<VirtualRow> rows,
        Dictionary<string, double> shapes,
        Func<VirtualRow, double> fallback)
    {
        _rows = rows;
        _shapes = shapes;
        _fallback = fallback;
        _measured = new double[rows.Count];
        // NaN marks an unmeasured row, so a measured height of 0 is kept.
        Array.Fill(_measured, double.NaN);
    }

    public IReadOnlyList<VirtualRow> Rows => _rows;
    public int Count => _rows.Count;
    public bool IsMeasured(int i) => !double.IsNaN(_measured[i]);

    public double Height(int i)
    {
        if (!double.IsNaN(_measured[i])) return _measured[i];
        return _shapes.TryGetValue(_rows[i].Shape, out var shape)
            ? shape
            : Math.Max(0, _fallback(_rows[i]));
    }

    // Records an exact height, keeps the row's shape at it (same-shape
    // siblings stop estimating), and reports whether anything changed.
    public bool SetMeasured(int i, double height)
    {
        // Unusable heights are ignored and report no change.
        if (double.IsNaN(height) || double.IsInfinity(height) || height < 0)
            return false;
        // An unmeasured row is compared with its current estimate, so a measurement matching the
        // estimate within 0.01 leaves the rollup clean.
        var changed = double.IsNaN(_measured[i])
            ? Math.Abs(Height(i) - height) > 0.01
            : Math.Abs(_measured[i] - height) > 0.01;
        _measured[i] = height;
        // The shapes dictionary is shared with the realizer and outlives each plan, so a new
        // height here re-estimates every unmeasured row of this shape; that alone forces a
        // recompute.
        if (!_shapes.TryGetValue(_rows[i].Shape, out var known)
            || Math.Abs(known - height) > 0.01)
        {
            _shapes[_rows[i].Shape] = height;
            changed = true;
        }
        if (changed) _dirty = true;
        return changed;
    }

    private void Recompute()
    {
        if (!_dirty) return;
        // _tops holds Count + 1 entries; the extra one is the total.
        if (_tops.Length != _rows.Count + 1)
            _tops = new double[_rows.Count + 1];
        var top = 0d;
        for (var i = 0; i < _rows.Count; i++)
        {
            _tops[i] = top;
            top += Height(i);
        }
        _tops[_rows.Count] = top;
        _dirty = false;
    }

    // Top offset of row i; Top(Count) is the total extent.
    public double Top(int i)
    {
        Recompute();
        // Clamped: Top(-1) is 0 and any index past Count gives the total.
        return _tops[Math.Clamp(i, 0, _rows.Count)];
    }

    public double Total => Top(_rows.Count);

    // The row containing offset y (clamped). Binary search.
    public int RowAt(double y)
    {
        Recompute();
        // An empty layout still answers 0, though no row 0 exists.
        if (_rows.Count == 0) return 0;
        if (y <= 0) return 0;
        var lo = 0;
        var hi = _rows.Count - 1;
        while (lo < hi)
        {
            // Rounding mid up guarantees progress when lo = mid; rounding down would loop forever
            // once hi = lo + 1. The result is the last row whose top is at or below y, so
            // zero-height rows resolve to the last of equal tops.
            var mid = (lo + hi + 1) / 2;
            if (_tops[mid] <= y) lo = mid;
            else hi = mid - 1;
        }
        return lo;
    }

    // The realized band [first..last] for a viewport at `offset` with
    // `overscan` of extra above and below. `last < first` = no rows.
    public (int First, int Last) Window(double offset, double viewport, double overscan)
    {
        if (_rows.Count == 0) return (0, -1);
        var start = Math.Max(0, offset - overscan);
        // A negative viewport counts as 0.
        var end = offset + Math.Max(0, viewport) + overscan;
        var first = RowAt(start);
        var last = RowAt(end);
        // RowAt's "contains y" rule can overshoot by one when end lands
        // exactly on a boundary; back it off so the extent stays minimal.
        if (last > first && Top(last) >= end) last--;
        return (first, last);
    }

    // A row-relative reference point: the row containing `offset` and the
    // distance below its top. Restore it with OffsetOf.
    public VirtualAnchor Anchor(double offset)
    {
        var row = RowAt(offset);
        return new VirtualAnchor(row, offset - Top(row));
    }

    public double OffsetOf(VirtualAnchor anchor)
    {
        if (_rows.Count == 0) return 0d;
        return Top(anchor.Row) + anchor.Delta;
    }
}

// Row-relative refill reference. Coordinates are deliberately relative to the
// row's own top rather than page-absolute; see VirtualMenuLayout.Anchor.
internal readonly record struct VirtualAnchor(int Row, double Delta);

// The windowed realization engine: realize the band, sync the diff (realize
// the new rows, release the old ones minus pinned), fold measured heights
// back into the layout, and report any scroll drift. Group pinning is the
// driver's policy in `pinned` / `release`. At most four passes.
internal sealed class VirtualMenuRealizer<T> where T : class
{
    private readonly Func<int, IReadOnlyList<VirtualRow>> _plan;
    private readonly Dictionary<string, double> _shapes;
    private readonly Func<VirtualRow, double> _fallback;
    private readonly Dictionary<int, T> _live = [];

    public VirtualMenuLayout? Layout { get; private set; }
    public IReadOnlyDictionary<int, T> Live => _live;

    // The band the last completed Realize pass settled on.
    // {0, -1} = nothing realized.
    public (int First, int Last) Window { get; private set; } = (0, -1);

    // Cheap probe: would an observation at this metrics send us through a
    // realize pass?
    public bool NeedsMeasure(double offset, double viewport)
    {
        if (Layout == null) return true;
        var (first, last) = Layout.Window(offset, viewport,
            TakingVirtualMenu.Overscan(viewport));
        return first != Window.First || last != Window.Last;
    }

    public VirtualMenuRealizer(
        Func<int, IReadOnlyList<VirtualRow>> plan,
        Dictionary<string, double> shapes,
        Func<VirtualRow, double> fallback)
    {
        _plan = plan;
        _shapes = shapes;
        _fallback = fallback;
    }

    private int _columns;

    // One realization pass for the current plan at (columns, offset, viewport).
    // Returns the offset to scroll to when the anchored row moved by more
    // than half a pixel, else null.
    public double? Realize(
        int columns,
        double offset,
        double viewport,
        Func<VirtualRow, T> build,
        Action<int, T> release,
        Func<T, double> measure,
        Func<T, bool> pinned)
    {
        columns = Math.Max(1, columns);
        VirtualAnchor? target = null;
        if (Layout == null || columns != _columns)
        {
            // Refill: rows form anew at this width. Capture the row under the
            // viewport BEFORE releasing the stale bands, then place the
            // viewport relative to its counterpart in the new plan.
            VirtualRow? anchorRow = null;
            double anchorDelta = 0;
            // Anchoring is skipped at offset 0, so a refill at the top never asks for a scroll.
            if (Layout is { Count: > 0 } oldLayout && offset > 0)
            {
                var pivot = oldLayout.Anchor(offset);
                anchorRow = oldLayout.Rows[pivot.Row];
                anchorDelta = pivot.Delta;
            }
            // Copied first because Drop removes from _live while the keys are enumerated.
            foreach (var i in _live.Keys.ToList()) Drop(i, release);
            _columns = columns;
            Layout = new VirtualMenuLayout(_plan(columns), _shapes, _fallback);
            // After a width change an old row's start may fall inside a wider or narrower new row;
            // RowOf finds the row holding it.
            if (anchorRow != null)
                target = new VirtualAnchor(
                    TakingVirtualMenu.RowOf(Layout.Rows, anchorRow.Value),
                    anchorDelta);
        }
        else if (offset > 0)
        {
            // Same width: keep the viewport on the same row-relative point
            // while measured heights above it change.
            target = Layout.Anchor(offset);
        }

        var o = offset;
        var overscan = TakingVirtualMenu.Overscan(viewport);
        // Each pass's measurements can move the band, so passes repeat; four caps the work, and
        // the last band stands even if still shifting.
        for (var step = 0; step < 4; step++)
        {
            var (first, last) = Layout.Window(o, viewport, overscan);
            var (realize, release2) = TakingVirtualMenu.Diff(
                _live.Keys, first, last, i => pinned(_live[i]));
            foreach (var i in release2) Drop(i, release);
            foreach (var i in realize) _live[i] = build(Layout.Rows[i]);
            var deltaChanged = false;
            foreach (var (i, e) in _live)
                deltaChanged |= Layout.SetMeasured(i, measure(e));
            Window = (first, last);
            // The next band is computed at the corrected offset so rows above the anchor that grew
            // or shrank do not pull the view away.
            if (target != null) o = Layout.OffsetOf(target.Value);
            // Stop once the band and the metrics are both settled.
            if (!deltaChanged && realize.Count == 0) break;
        }

        // Moves under half a pixel are not reported, and with no anchor nothing is ever reported.
        return target != null && Math.Abs(o - offset) > 0.5
            ? o
            : null;
    }

    private void Drop(int i, Action<int, T> release)
    {
        // An index not live is ignored and release is not called for it.
        if (!_live.Remove(i, out var entry)) return;
        release(i, entry);
    }
}
