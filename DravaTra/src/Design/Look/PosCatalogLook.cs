namespace DravaTra.Design.Look;

/// <summary>How the catalogue's list view lays out.</summary>
public static class PosCatalogLook
{
    /// <summary>The narrowest a list column may be, in DIPs at scale 1.</summary>
    public const double MinColumnDip = 220;

    /// <summary>
    /// The columns a list of <paramref name="width"/> DIPs takes: the site's count (1–4) when each column keeps at least
    /// <see cref="MinColumnDip"/> × <paramref name="scale"/>, else as many as fit, never fewer than one.
    /// </summary>
    public static int ListColumnsFor(double width, int configured, double scale)
    {
        var wanted = Math.Clamp(configured, 1, 4);
        if (width <= 0) return 1;
        var fit = (int)Math.Floor(width / (MinColumnDip * (scale > 0 ? scale : 1)));
        return Math.Clamp(Math.Min(wanted, fit), 1, 4);
    }
}
