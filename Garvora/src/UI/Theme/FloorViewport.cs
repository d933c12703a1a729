namespace Garvora.UI.Theme;

/// <summary>
/// The visible window onto a hall scheme: its pixel size and the views it allows. Zoom stays
/// between three quarters of the fit scale and a fixed close-up, and panning never lets the scheme
/// leave the window entirely.
/// </summary>
public sealed class FloorViewport
{
    /// <summary>Margin around the scheme, in pixels.</summary>
    public const double Padding = 12;
    /// <summary>Smallest on-screen size, in pixels, a seating place should have at the start view.</summary>
    public const double MinTargetPx = 44;
    private const double MinViewportHeight = 160;

    private readonly FloorRect _bounds;
    private readonly double? _minCell;

    private FloorViewport(FloorRect bounds, double? minCell, double width, double height)
    {
        _bounds = bounds.IsEmpty ? new FloorRect(bounds.X0, bounds.Y0, bounds.X0 + 1, bounds.Y0 + 1) : bounds;
        _minCell = minCell;
        ViewportWidth = width;
        ViewportHeight = height;
        FitScale = ScaleToShow(_bounds);
        MinScale = FitScale * 0.75;
        MaxScale = Math.Max(FitScale * 6, 160);
    }

    public double ViewportWidth { get; }
    public double ViewportHeight { get; }
    public double FitScale { get; }
    public double MinScale { get; }
    public double MaxScale { get; }

    /// <summary>
    /// A viewport <paramref name="width"/> wide, as tall as the scheme needs at full width but no
    /// taller than <paramref name="maxHeight"/>.
    /// </summary>
    public static FloorViewport Of(FloorRect bounds, double? minCell, double width, double maxHeight)
    {
        var inner = Math.Max(1, width - 2 * Padding);
        var natural = bounds.IsEmpty ? MinViewportHeight : bounds.Height * inner / bounds.Width + 2 * Padding;
        var height = Math.Min(Math.Max(MinViewportHeight, maxHeight), Math.Max(MinViewportHeight, natural));
        return new FloorViewport(bounds, minCell, width, height);
    }

    /// <summary>The whole scheme, centred.</summary>
    public FloorView Fit() => Show(_bounds);

    /// <summary>A box of the scheme (an area), centred and as large as fits.</summary>
    public FloorView Focus(FloorRect rect) => rect.IsEmpty ? Fit() : Show(rect);

    /// <summary>
    /// The first view: the whole scheme when its smallest place is still big enough to tap,
    /// otherwise zoomed so it is, from the scheme's top-left corner.
    /// </summary>
    public FloorView Start()
    {
        if (_minCell is not { } cell || cell <= 0 || FitScale * cell >= MinTargetPx) return Fit();
        var scale = Math.Min(MaxScale, MinTargetPx / cell);
        return Clamp(new FloorView(scale, Padding - _bounds.X0 * scale, Padding - _bounds.Y0 * scale));
    }

    /// <summary>A saved view, brought back within this viewport's limits.</summary>
    public FloorView Keep(FloorView view) => Clamp(view);

    /// <summary>Zooms by <paramref name="factor"/> keeping the cell under (x, y) in place.</summary>
    public FloorView ZoomAt(FloorView view, double x, double y, double factor)
    {
        if (!double.IsFinite(factor) || factor <= 0) return view;
        var scale = Math.Clamp(view.Scale * factor, MinScale, MaxScale);
        var (cx, cy) = ToCells(view, x, y);
        return Clamp(new FloorView(scale, x - cx * scale, y - cy * scale));
    }

    /// <summary>Moves the view by a pixel displacement.</summary>
    public FloorView PanBy(FloorView view, double dx, double dy) =>
        Clamp(view with { OffsetX = view.OffsetX + dx, OffsetY = view.OffsetY + dy });

    /// <summary>The scheme cell under a viewport pixel.</summary>
    public (double X, double Y) ToCells(FloorView view, double x, double y) =>
        ((x - view.OffsetX) / view.Scale, (y - view.OffsetY) / view.Scale);

    private double ScaleToShow(FloorRect rect) =>
        Math.Max(0.01, Math.Min((ViewportWidth - 2 * Padding) / rect.Width, (ViewportHeight - 2 * Padding) / rect.Height));

    private FloorView Show(FloorRect rect)
    {
        var scale = Math.Clamp(ScaleToShow(rect), MinScale, MaxScale);
        var ox = (ViewportWidth - rect.Width * scale) / 2 - rect.X0 * scale;
        var oy = (ViewportHeight - rect.Height * scale) / 2 - rect.Y0 * scale;
        return Clamp(new FloorView(scale, ox, oy));
    }

    // A scheme smaller than the window may sit anywhere inside it; a larger one may not pull away
    // from either edge.
    private FloorView Clamp(FloorView v)
    {
        var scale = Math.Clamp(v.Scale, MinScale, MaxScale);
        double Axis(double offset, double lo, double hi, double size)
        {
            var a = Padding - lo * scale;
            var b = size - Padding - hi * scale;
            return Math.Clamp(offset, Math.Min(a, b), Math.Max(a, b));
        }
        return new FloorView(scale, Axis(v.OffsetX, _bounds.X0, _bounds.X1, ViewportWidth),
            Axis(v.OffsetY, _bounds.Y0, _bounds.Y1, ViewportHeight));
    }
}
