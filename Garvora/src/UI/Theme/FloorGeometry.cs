using Garvora.Orders.Hall;

namespace Garvora.UI.Theme;

/// <summary>Geometry of a hall scheme in cells: bounding boxes, drawing order and hit testing.</summary>
public static class FloorGeometry
{
    /// <summary>The axis-aligned box of an element, rotation around its centre included.</summary>
    public static FloorRect ElementAabb(FloorElement el)
    {
        var rad = (el.Rotation ?? 0) * Math.PI / 180;
        double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
        var hw = (el.W * cos + el.H * sin) / 2;
        var hh = (el.W * sin + el.H * cos) / 2;
        double cx = el.X + el.W / 2, cy = el.Y + el.H / 2;
        return new FloorRect(cx - hw, cy - hh, cx + hw, cy + hh);
    }

    /// <summary>Rooms and areas first, then other decor and unknown kinds, then seating places on top; saved order within each layer.</summary>
    public static IReadOnlyList<FloorElement> DrawOrder(IEnumerable<FloorElement> elements) =>
        elements.Select((e, i) => (e, i))
            .OrderBy(x => x.e.IsBindable && x.e.IsKnownKind ? 2 : x.e.ResolvedKind is "room" or "area" ? 0 : 1)
            .ThenBy(x => x.i)
            .Select(x => x.e)
            .ToList();

    /// <summary>
    /// The seating place at a point: the topmost one whose box, grown by
    /// <paramref name="tolerance"/> cells, holds it, the nearest box winning; null when none.
    /// </summary>
    public static FloorElement? HitTest(IReadOnlyList<FloorElement> order, double x, double y, double tolerance)
    {
        FloorElement? best = null;
        var bestDistance = double.MaxValue;
        for (var i = order.Count - 1; i >= 0; i--)
        {
            var el = order[i];
            if (!el.IsBindable || !el.IsKnownKind) continue;
            var box = ElementAabb(el);
            var dx = Math.Max(0, Math.Max(box.X0 - x, x - box.X1));
            var dy = Math.Max(0, Math.Max(box.Y0 - y, y - box.Y1));
            var distance = Math.Sqrt(dx * dx + dy * dy);
            if (distance <= tolerance && distance < bestDistance)
            {
                best = el;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>The short side of the smallest seating place in cells; null when the hall has none.</summary>
    public static double? MinTargetCells(HallPlan hall)
    {
        var sides = hall.Elements.Where(e => e.IsBindable && e.W > 0 && e.H > 0).Select(e => Math.Min(e.W, e.H)).ToList();
        return sides.Count == 0 ? null : sides.Min();
    }

    /// <summary>The label an unlabelled element gets: the bar and kitchen texts for those kinds, else none.</summary>
    public static string? DefaultLabel(FloorElement el, string bar, string kitchen) => el.ResolvedKind switch
    {
        "bar" => bar,
        "kitchen" => kitchen,
        _ => null,
    };
}
