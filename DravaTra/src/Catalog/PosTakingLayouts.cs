using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.Catalog;

/// <summary>The taking screen's layout from its geometry and the room it has.</summary>
public static class PosTakingLayouts
{
    /// <summary>The design tokens' scale for the interface size (larger keys, text and gaps).</summary>
    public static double TokenScale(PosUiScale scale) => scale == PosUiScale.Lg ? 1.15 : 1;

    /// <summary>The ticket's width for its setting, scaled.</summary>
    public static double TicketWidth(PosTakingGeometry g) =>
        g.TicketWidth switch { PosTakingGeometry.Width.Narrow => 320, PosTakingGeometry.Width.Wide => 460, _ => 380 } * TokenScale(g.UiScale);

    /// <summary>
    /// The layout for <paramref name="width"/> × <paramref name="height"/>: the ticket stands beside the menu while the
    /// menu keeps at least two tiles of <paramref name="minTile"/>, else under it; a configured side layout that does
    /// not fit falls back (and says so). Paginated keeps the ticket beside, compact.
    /// </summary>
    public static PosTakingLayout Resolve(PosTakingGeometry g, double width, double height, double minTile)
    {
        var ticket = TicketWidth(g);
        var menuMin = 2 * minTile + 24;
        if (width <= 0 || height <= 0 || width < minTile + 16)
            return new PosTakingLayout(PosWebLayoutKind.TooSmall, PosTicketPlacement.Under, g.TicketSide, Math.Max(0, width), 0, true, true, 0.5,
                g.LayoutMode != PosTakingGeometry.Mode.Auto);
        var fitsSide = width - ticket >= menuMin;
        var fitsCompact = width - 0.8 * ticket >= menuMin;
        var wantsUnder = g.LayoutMode == PosTakingGeometry.Mode.Stacked;
        if (!wantsUnder && (fitsSide || fitsCompact))
        {
            var compact = !fitsSide || g.LayoutMode == PosTakingGeometry.Mode.Paginated || height < 600;
            var w = fitsSide ? ticket : Math.Floor(0.8 * ticket);
            var kind = width >= 1280 ? PosWebLayoutKind.Wide : PosWebLayoutKind.Medium;
            return new PosTakingLayout(kind, PosTicketPlacement.Side, g.TicketSide, w, width - w, compact, false, 1, false);
        }
        var share = height >= 900 ? 0.4 : 0.5;
        return new PosTakingLayout(PosWebLayoutKind.Narrow, PosTicketPlacement.Under, g.TicketSide, width, width, true, height < 700, share,
            g.LayoutMode is PosTakingGeometry.Mode.Side or PosTakingGeometry.Mode.Paginated);
    }
}
