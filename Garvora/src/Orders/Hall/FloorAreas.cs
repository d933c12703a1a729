using Garvora.UI.Theme;

namespace Garvora.Orders.Hall;

/// <summary>
/// The zones of a hall scheme (its <c>area</c> elements: halls, terraces) and the boxes the scheme view fits:
/// the whole scheme or one zone with the places in it.
/// </summary>
public static class FloorAreas
{
    /// <summary>Cells kept under the lowest places when bill plates are drawn beneath the tables.</summary>
    public const double PlateRoom = 1;

    /// <summary>The hall's zones in scheme order; zones without a size are left out.</summary>
    public static IReadOnlyList<FloorArea> AreasOf(HallPlan hall) =>
        [.. hall.Elements.Where(e => e.ResolvedKind == "area" && e.W > 0 && e.H > 0)
            .Select(e => new FloorArea(e.Id, e.Label, e.X, e.Y, e.W, e.H, e.Outdoor))];

    /// <summary>The hall is split into two or more zones (the view then offers one chip per zone).</summary>
    public static bool IsMultiArea(HallPlan hall) => AreasOf(hall).Count > 1;

    /// <summary>The box of every element of the scheme, with room for the plates under the tables when they are shown.</summary>
    public static FloorRect SchemeBounds(HallPlan hall, bool bottomPlates) =>
        Union(hall.Elements.Select(Box), bottomPlates) ?? new FloorRect(0, 0, 0, 0);

    /// <summary>
    /// The zone's box grown to the places standing in it (a table on the zone's edge stays whole); null when the hall
    /// has no such zone.
    /// </summary>
    public static FloorRect? FocusRect(HallPlan hall, string areaId, bool bottomPlates)
    {
        if (AreasOf(hall).FirstOrDefault(a => a.Id == areaId) is not { } area) return null;
        var zone = new FloorRect(area.X, area.Y, area.X + area.W, area.Y + area.H);
        var inside = hall.Elements.Where(e => e.IsBindable).Select(Box).Where(b => Contains(zone, Centre(b)));
        return Union(inside.Append(zone), bottomPlates);
    }

    /// <summary>The zone's chip: its name, else the hall's name with the zone's number.</summary>
    public static string Label(FloorArea area, int index, string hallName) =>
        string.IsNullOrWhiteSpace(area.Name) ? $"{hallName} {index + 1}".Trim() : area.Name.Trim();

    /// <summary>The element's box; a rotated element takes the box around its turned corners.</summary>
    private static FloorRect Box(FloorElement e)
    {
        if (e.Rotation is not { } deg || deg % 180 == 0) return new FloorRect(e.X, e.Y, e.X + e.W, e.Y + e.H);
        var rad = deg * Math.PI / 180;
        double cx = e.X + e.W / 2, cy = e.Y + e.H / 2;
        double hw = (Math.Abs(e.W * Math.Cos(rad)) + Math.Abs(e.H * Math.Sin(rad))) / 2;
        double hh = (Math.Abs(e.W * Math.Sin(rad)) + Math.Abs(e.H * Math.Cos(rad))) / 2;
        return new FloorRect(cx - hw, cy - hh, cx + hw, cy + hh);
    }

    private static FloorRect? Union(IEnumerable<FloorRect> boxes, bool bottomPlates)
    {
        FloorRect? all = null;
        foreach (var b in boxes)
            all = all is { } a ? new FloorRect(Math.Min(a.X0, b.X0), Math.Min(a.Y0, b.Y0), Math.Max(a.X1, b.X1), Math.Max(a.Y1, b.Y1)) : b;
        return all is { } r && bottomPlates ? r with { Y1 = r.Y1 + PlateRoom } : all;
    }

    private static (double X, double Y) Centre(FloorRect r) => ((r.X0 + r.X1) / 2, (r.Y0 + r.Y1) / 2);

    private static bool Contains(FloorRect r, (double X, double Y) p) => p.X >= r.X0 && p.X <= r.X1 && p.Y >= r.Y0 && p.Y <= r.Y1;
}
