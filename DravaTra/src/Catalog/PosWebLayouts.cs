using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Taking;
using Garvora.UI.Dialogs;

namespace DravaTra.Catalog;

/// <summary>The web-style taking screen: its layout at a size, the ticket header's density and what fits on its rows, the menu bar and the ticket dock.</summary>
public static class PosWebLayouts
{
    /// <summary>How the dock places SAVE and the pay button: their widths, SAVE's left edge, and whether they share the commands' last line.</summary>
    public sealed record DockLayout(double SaveWidth, double PayWidth, double SaveX, bool SaveAfterCommands, bool PayBesideSave);

    /// <summary>
    /// The layout for a window of <paramref name="width"/> × <paramref name="height"/>. A placement the screen already
    /// has is kept while the width stays within 40 DIPs of the switch point, so a resize near it does not flicker.
    /// </summary>
    public static PosTakingLayout ForTaking(PosTakingGeometry g, double width, double height, PosWebLayoutEnv env, PosTicketPlacement? current)
    {
        var lay = PosTakingLayouts.Resolve(g, width, height, env.MinTile);
        if (current is { } keep && keep != lay.Placement)
        {
            var near = PosTakingLayouts.Resolve(g, keep == PosTicketPlacement.Side ? width + 40 : width - 40, height, env.MinTile);
            if (near.Placement == keep)
                return near with { MenuWidth = keep == PosTicketPlacement.Side ? Math.Max(0, width - near.TicketWidth) : width, TicketWidth = keep == PosTicketPlacement.Side ? near.TicketWidth : width };
        }
        return lay;
    }

    /// <summary>The header is dense when asked for, when the ticket is compact, or on a narrow screen; roomy on a wide one.</summary>
    public static PosTicketHeaderDensity HeaderDensity(PosWebLayoutKind kind, bool ticketCompact, bool compactMode) =>
        compactMode || ticketCompact || kind is PosWebLayoutKind.Narrow or PosWebLayoutKind.TooSmall ? PosTicketHeaderDensity.High
        : kind == PosWebLayoutKind.Wide ? PosTicketHeaderDensity.Low
        : PosTicketHeaderDensity.Normal;

    /// <summary>The guest count stands in the header row unless the header is dense or the ticket narrower than 340 DIPs.</summary>
    public static bool GuestsInline(PosTicketHeaderDensity density, double width) => density != PosTicketHeaderDensity.High && width >= 340;

    /// <summary>The order status stands in the header row unless the header is dense.</summary>
    public static bool StatusInline(PosTicketHeaderDensity density) => density != PosTicketHeaderDensity.High;

    /// <summary>The least width the table button anchors in the header: narrower when dense, never over a third of the ticket.</summary>
    public static double HeaderAnchorMin(PosTicketHeaderDensity density, double width) =>
        Math.Min(density == PosTicketHeaderDensity.High ? 88 : 120, Math.Max(0, width) / 3);

    /// <summary>A menu-bar command keeps its label on a menu 900 DIPs wide or more; the ones people look for first keep it from 640.</summary>
    public static bool MenuBarLabel(string commandId, double menuWidth) =>
        menuWidth >= 900 || menuWidth >= 640 && commandId is "newOrder" or "openOrders" or "onlineOrdersOpen";

    /// <summary>The icon-only form of a menu-bar command: its glyph, with the badge count when there is one.</summary>
    public static string MenuBarIcon(string commandId, string label, int badge)
    {
        var glyph = Controller.PosTicketBlocks.IconOnly(label);
        return badge > 0 && glyph != label ? glyph + " " + badge.ToString(System.Globalization.CultureInfo.InvariantCulture) : glyph;
    }

    /// <summary>
    /// Lays the header's items in lines <paramref name="limit"/> wide: each takes its natural width (at least its
    /// minimum, at most the line), a line breaks before an item that would overrun it, and each line's spare width goes
    /// in equal parts to its growing items.
    /// </summary>
    public static IReadOnlyList<PosFlowPlace> HeaderFlow(IReadOnlyList<PosFlowItem> items, double limit, double gap)
    {
        var widths = items.Select(i => Math.Min(Math.Max(i.Width, i.MinWidth), Math.Max(0, limit))).ToList();
        var lineOf = new int[items.Count];
        int line = 0;
        double x = 0;
        for (var i = 0; i < items.Count; i++)
        {
            if (x > 0 && x + widths[i] > limit + 0.5) { line++; x = 0; }
            lineOf[i] = line;
            x += widths[i] + gap;
        }
        var places = new PosFlowPlace[items.Count];
        for (var l = 0; l <= line; l++)
        {
            var members = Enumerable.Range(0, items.Count).Where(i => lineOf[i] == l).ToList();
            if (members.Count == 0) continue;
            var used = members.Sum(i => widths[i]) + gap * (members.Count - 1);
            var growers = members.Count(i => items[i].Grow);
            var extra = growers > 0 ? Math.Max(0, limit - used) / growers : 0;
            double at = 0;
            foreach (var i in members)
            {
                var w = widths[i] + (items[i].Grow ? extra : 0);
                places[i] = new PosFlowPlace(l, at, w);
                at += w + gap;
            }
        }
        return places;
    }

    /// <summary>
    /// Places SAVE and pay in a dock <paramref name="full"/> wide whose command lines end at <paramref name="commandsEnd"/>:
    /// SAVE joins the commands' last line when it fits there, pay stands beside SAVE when both fit (pay shrinks to its
    /// stacked-label width <paramref name="payStacked"/> before giving up), else each takes a line.
    /// </summary>
    public static DockLayout DockFlow(double full, double commandsEnd, double save, double payStacked, double gap)
    {
        var afterCommands = commandsEnd > 0 && commandsEnd + gap + save <= full;
        var saveX = afterCommands ? commandsEnd + gap : 0;
        var room = full - saveX - save - gap;
        var besides = room >= payStacked;
        var pay = besides ? room : full;
        if (!besides && afterCommands)
        {
            afterCommands = false;
            saveX = 0;
            room = full - save - gap;
            besides = room >= payStacked;
            pay = besides ? room : full;
        }
        return new DockLayout(save, Math.Max(0, pay), saveX, afterCommands, besides);
    }
}
