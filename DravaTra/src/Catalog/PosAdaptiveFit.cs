using Garvora.UI.Input;

namespace DravaTra.Catalog;

/// <summary>How the taking screen adapts to the room it has: the function pad, wrapping rows, key heights, the window at start.</summary>
public static class PosAdaptiveFit
{
    /// <summary>The narrowest the pay button may get.</summary>
    public const double PayMinDip = 112;

    /// <summary>A row fitted into its lines: the ids shown, the ids moved to "more", and the lines used.</summary>
    public sealed record RowFit(IReadOnlyList<string> Shown, IReadOnlyList<string> Overflow, int Lines);

    /// <summary>
    /// Fits a wrapping row of <paramref name="items"/> into at most <paramref name="maxLines"/> lines of
    /// <paramref name="available"/> width. Kept items (<paramref name="keepWidths"/>) always stay; the others stay in
    /// order while they fit, and once one does not, it and all after it move to "more" — whose button
    /// (<paramref name="moreWidth"/>) then takes room on the last line.
    /// </summary>
    public static RowFit FitRow(IReadOnlyList<PosFitItem> items, double available, double moreWidth, int maxLines,
        IReadOnlyDictionary<string, double>? keepWidths = null)
    {
        if (double.IsInfinity(available) || available <= 0 || maxLines <= 0)
            return new RowFit([.. items.Select(i => i.Id)], [], 1);
        var keep = keepWidths ?? new Dictionary<string, double>();
        for (var reserve = 0; reserve < 2; reserve++)
        {
            var budget = items.Where(i => keep.ContainsKey(i.Id)).Sum(i => i.Width) + (reserve == 1 ? moreWidth : 0);
            var shown = new List<string>();
            var overflow = new List<string>();
            int lines = 1;
            double x = 0;
            bool full = false;
            foreach (var item in items)
            {
                var kept = keep.ContainsKey(item.Id);
                if (!kept && full) { overflow.Add(item.Id); continue; }
                if (x > 0 && x + item.Width > available) { lines++; x = 0; }
                var left = (maxLines - lines) * available + (available - x);
                if (!kept && (lines > maxLines || left - item.Width < budget - 0.5))
                {
                    full = true;
                    overflow.Add(item.Id);
                    continue;
                }
                if (kept) budget -= item.Width;
                x += item.Width;
                shown.Add(item.Id);
            }
            if (overflow.Count == 0 || reserve == 1 || moreWidth <= 0) return new RowFit(shown, overflow, Math.Min(lines, maxLines));
        }
        return new RowFit([.. items.Select(i => i.Id)], [], 1);
    }

    /// <summary>
    /// The function pad for the width it gets: as many columns (up to the pad's own) as keys of the form factor's
    /// smallest width fit, and no more rows than the commands fill.
    /// </summary>
    public static PosFunctionPad FitPad(PosFunctionPad pad, int commands, double width, PosFormFactor formFactor, double gap)
    {
        var key = formFactor switch { PosFormFactor.Touch => 88d, PosFormFactor.Phone => 72d, _ => 64d };
        var cols = width > 0 ? Math.Clamp((int)Math.Floor((width + gap) / (key + gap)), 1, Math.Max(1, pad.Cols)) : Math.Max(1, pad.Cols);
        var rows = Math.Clamp((int)Math.Ceiling(Math.Max(1, commands) / (double)cols), 1, Math.Max(1, pad.Rows));
        return pad with { Cols = cols, Rows = rows };
    }

    /// <summary>
    /// Whether a pad docked above the ticket total costs the ticket too many rows: its keys take more than a third of
    /// the ticket column (a small screen class makes keys taller).
    /// </summary>
    public static bool PadCostsTicketRows(double ticketColumnHeight, PosFunctionPad pad, PosScreenSizeClass screen)
    {
        if (ticketColumnHeight <= 0) return false;
        var keyHeight = screen.Id is "phone" or "small-tablet" ? 56d : pad.Large ? 72d : 48d;
        return pad.Rows * keyHeight > ticketColumnHeight / 3;
    }

    /// <summary>A key's height in a compact ticket: 9 mm of the real screen, never below <paramref name="floor"/>.</summary>
    public static double CompactKeyHeight(double dipPerMm, double floor) => Math.Max(floor, Math.Round(dipPerMm * 9));

    /// <summary>The header merges into one row on a short or narrow window.</summary>
    public static bool MergedHead(double width, double height) => width > 0 && height > 0 && (height < 720 || width < 1024);

    /// <summary>A touch register starts maximized on a work area up to full-HD (in DIPs), where a window would waste the screen.</summary>
    public static bool StartMaximized(bool touch, double workWidth, double workHeight) =>
        touch && workWidth > 0 && workHeight > 0 && workWidth <= 1920 && workHeight <= 1200;
}
