using DravaTra.App.Design.Shell;

namespace DravaTra.App.Design.Commands;

/// <summary>
/// Layout logic for the More list flyout, kept pure: it decides which side of the anchor the
/// panel falls on and how many commands fit per column.
/// </summary>
public static class PosDesignMoreList
{
    /// <summary>
    /// The panel's placement: above the anchor when the list runs out of room below it and more
    /// room is left above, and split into enough columns to fit in whichever space remains.
    /// </summary>
    public static (double Left, double Top, int PerColumn, int Columns) Placement(
        PosDesignBox anchor, int n, double w, double rowH, double layerW, double layerH)
    {
        // The room below leaves a 4-unit gap under the anchor and a 4-unit margin at the layer's
        // bottom edge; the room above does the same at the top.
        double below = layerH - (anchor.Bottom + 4) - 4;
        double above = anchor.Y - 4 - 4;
        // A tie in room keeps the panel below. Example: layerH 600, anchor Y 470 and Bottom 500,
        // rowH 30, n 10 gives below 92 and above 462, so it goes above with 15 rows per column.
        bool fits = n * rowH <= below || below >= above;
        double avail = fits ? below : above;
        int perCol = Math.Max(1, (int)Math.Floor(avail / rowH));
        // When not even one row fits, every command goes into a single column instead of making
        // one column per command.
        if (avail < rowH) perCol = Math.Max(1, n);
        int columns = (int)Math.Ceiling((double)n / perCol);
        double height = Math.Min(n, perCol) * rowH;
        // That cramped case always opens upward, clamped to the top margin.
        double top = avail < rowH ? Math.Max(4, anchor.Y - 4 - height)
                     : fits ? anchor.Bottom + 4 : anchor.Y - 4 - height;
        // The panel is right-aligned with the anchor. If that would cross the left margin, it is
        // left-aligned with the anchor and pulled back to stay 4 units inside the right edge.
        double left = anchor.Right - columns * w;
        if (left < 4) left = Math.Min(anchor.X, layerW - columns * w - 4);
        return (Math.Max(4, left), Math.Max(4, top), perCol, columns);
    }

    /// <summary>
    /// Separate overlapping boxes along the axis of their larger centre offset, cutting both at
    /// the midpoint between their centres.
    /// </summary>
    public static List<PosDesignBox> Separate(IReadOnlyList<PosDesignBox> boxes)
    {
        // Boxes are edited in a copy, so the caller's list is left unchanged.
        var r = boxes.ToList();
        for (int i = 0; i < r.Count; i++)
        {
            for (int j = i + 1; j < r.Count; j++)
            {
                // Each pair is re-read, so later pairs see boxes already cut by earlier ones.
                var a = r[i];
                var b = r[j];
                // Boxes that only share an edge do not overlap.
                if (a.X >= b.Right || b.X >= a.Right || a.Y >= b.Bottom || b.Y >= a.Bottom) continue;
                // Equal offsets are split vertically. Example: centres at Y 50 and 110 cut at 80.
                if (Math.Abs(a.CenterY - b.CenterY) >= Math.Abs(a.CenterX - b.CenterX))
                {
                    double mid = (a.CenterY + b.CenterY) / 2;
                    (int top, int bot) = a.CenterY <= b.CenterY ? (i, j) : (j, i);
                    var upper = r[top];
                    // Each box keeps at least 1 unit of size, even when the midpoint lies outside
                    // it.
                    upper = upper with { H = Math.Max(1, mid - r[top].Y) };
                    r[top] = upper;
                    var lower = r[bot];
                    lower = lower with { Y = mid };
                    // Bottom is read from the list entry, which is not yet updated, so the lower
                    // box keeps its original bottom edge.
                    lower = lower with { H = Math.Max(1, r[bot].Bottom - mid) };
                    r[bot] = lower;
                }
                else
                {
                    double mid = (a.CenterX + b.CenterX) / 2;
                    (int left, int right) = a.CenterX <= b.CenterX ? (i, j) : (j, i);
                    var first = r[left];
                    first = first with { W = Math.Max(1, mid - r[left].X) };
                    r[left] = first;
                    var second = r[right];
                    second = second with { X = mid };
                    second = second with { W = Math.Max(1, r[right].Right - mid) };
                    r[right] = second;
                }
            }
        }
        return r;
    }
}
