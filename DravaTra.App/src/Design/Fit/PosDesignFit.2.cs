using System.Globalization;
using DravaTra.App.Design.Commands;
using DravaTra.Catalog;
using DravaTra.Design.Session;

namespace DravaTra.App.Design.Fit;

/// <summary>The pure half of the design-mode fit (design-mode-fit).</summary>
/// <remarks>
/// Width and height classify the window; the device only modulates the
/// target sizes inside a class. Everything here is pure, so it can be tested
/// without a window.
/// </remarks>
public static class PosDesignFit
{
    /// <summary>Below this design nothing useful fits, so we say it.</summary>
    public const double TooSmallWidth = 480;

    /// <summary>Below this height nothing useful fits either.</summary>
    public const double TooSmallHeight = 360;

    /// <summary>Narrow below this width.</summary>
    public const double NarrowWidth = 720;

    /// <summary>Narrow below this height.</summary>
    public const double NarrowHeight = 560;

    /// <summary>Wide from this width.</summary>
    public const double WideWidth = 1280;

    /// <summary>Width of the panel band.</summary>
    public const double SidePanel = 360;

    /// <summary>Medium puts the side slot beside the screen from this width.</summary>
    public const double MediumSideFrom = 1000;

    /// <summary>Default minimum target size for mouse use, in dip.</summary>
    public const double MouseTarget = 36;

    /// <summary>Classifies the window by its width, height and device size class.</summary>
    public static PosDesignLayoutMode ModeOf(double width, double height,
        string sizeClass)
    {
        // Too small wins over every other class, and either dimension alone is enough: a 1000x300
        // window is too small, not narrow.
        if (width < TooSmallWidth || height < TooSmallHeight)
            return PosDesignLayoutMode.TooSmall;

        // A phone or small-tablet size class is always narrow, however large the window. The size
        // class is compared exactly and case-sensitively.
        if (width < NarrowWidth || height < NarrowHeight
            || sizeClass is "phone" or "small-tablet")
            return PosDesignLayoutMode.Narrow;

        // Wide starts at exactly 1280. Everything between the narrow limits and that width is
        // medium.
        return width >= WideWidth ? PosDesignLayoutMode.Wide : PosDesignLayoutMode.Medium;
    }

    /// <summary>The stable code of a layout mode.</summary>
    public static string ModeCode(PosDesignLayoutMode m) => m switch
    {
        PosDesignLayoutMode.TooSmall => "too-small",
        PosDesignLayoutMode.Narrow => "narrow",
        PosDesignLayoutMode.Medium => "medium",
        _ => "wide",
    };

    /// <summary>
    /// Unknown or empty codes give null, so that StartView falls back to the mode's default view.
    /// </summary>
    public static PosDesignViewKind? ParseView(string v) => v switch
    {
        "screen" => PosDesignViewKind.Screen,
        "list" => PosDesignViewKind.List,
        _ => null,
    };

    /// <summary>
    /// Every kind other than List writes "screen".
    /// </summary>
    public static string ViewCode(PosDesignViewKind v) =>
        v == PosDesignViewKind.List ? "list" : "screen";

    /// <summary>The remembered view wins; otherwise narrow opens the list.</summary>
    public static PosDesignViewKind StartView(PosDesignLayoutMode mode, string? remembered) =>
        ParseView(remembered ?? "")
            ?? ((mode is PosDesignLayoutMode.Narrow or PosDesignLayoutMode.TooSmall)
                ? PosDesignViewKind.List : PosDesignViewKind.Screen);

    /// <summary>On touch, a target is at least 9 mm wide.</summary>
    public static double MinTargetDip(bool touch, double? dipPerMm, double themeTarget = MouseTarget)
    {
        // The floor is at least 1 dip, even when the theme target is zero or negative.
        double floor = Math.Max(themeTarget, 1);
        // Without touch, or without a positive scale, only the theme target applies.
        if (!touch || dipPerMm is null or <= 0)
            return floor;
        // At 3.78 dip/mm, 9 mm is 34.02 and rounds up to 35, so the 36 dip floor stays. At 5
        // dip/mm the minimum is 45.
        return Math.Max(floor, Math.Ceiling(9 * dipPerMm.Value));
    }

    /// <summary>
    /// The whole contract for one window, computed once. The render, the zone
    /// panel and the bar all read this rather than re-deriving rules.
    /// </summary>
    public static PosDesignFitLayout Of(double width, double height, string sizeClass,
        bool touch, double? dipPerMm, double themeTarget = MouseTarget)
    {
        var mode = ModeOf(width, height, sizeClass);
        double minTarget = MinTargetDip(touch, dipPerMm, themeTarget);
        bool narrow = mode is PosDesignLayoutMode.Narrow or PosDesignLayoutMode.TooSmall;
        bool wide = mode == PosDesignLayoutMode.Wide;
        // Medium gets the side slot only from 1000 wide. Below that its panel goes under the
        // screen.
        bool mediumSide = mode == PosDesignLayoutMode.Medium && width >= MediumSideFrom;
        // With a 36 dip target this gives 44, and the next derived size (target + 4) gives 40.
        var barHeight = Math.Ceiling(minTarget + 8);
        // The last argument is millimetres per dip. It is null when there is no positive scale.
        return new PosDesignFitLayout(
            mode, width, height,
            narrow ? PosDesignViewKind.List : PosDesignViewKind.Screen,
            !wide,
            wide,
            narrow ? PosDesignPanelPlacement.Bottom : PosDesignPanelPlacement.Side,
            wide || mediumSide ? PosDesignPanelPlacement.Side : PosDesignPanelPlacement.Bottom,
            SidePanel,
            minTarget,
            barHeight,
            Math.Ceiling(minTarget + 4),
            dipPerMm is { } d && d > 0 ? 1 / d : null);
    }

    /// <summary>No reliable per-monitor scale: no small numbers, say why.</summary>
    public static bool SizeUnknown(bool touch, PosScreenSizeSource source) =>
        touch && source == PosScreenSizeSource.Fallback;

    /// <summary>
    /// Every fit complaint for a page in its current mode, collected in one pass.
    /// </summary>
    /// <param name="sizes">element id -> size in dip.</param>
    /// <param name="money">which elements carry money: 12 mm instead of 9 mm.</param>
    /// <param name="source">Where the numbers came from. A guessed scale reports
    /// itself instead of producing sizes.</param>
    public static IReadOnlyList<PosDesignWarning> Warnings(bool touch,
        PosScreenSizeSource source, double? dipPerMm,
        IEnumerable<PosDesignZoneFit> zones,
        IReadOnlyDictionary<string, (double W, double H)> sizes,
        Func<string, bool> money)
    {
        var list = new List<PosDesignWarning>();
        // On touch with a fallback scale, the scale is dropped. SmallMm then returns null for
        // every element, and one SizeUnknown warning stands in for sizes taken from a guessed
        // scale. Overflow is still reported.
        bool unknown = SizeUnknown(touch, source);
        double? den = unknown ? null : dipPerMm;
        if (unknown)
            list.Add(new PosDesignWarning(PosDesignWarningKind.SizeUnknown, null, null, null, false));
        foreach (var z in zones)
        {
            // Overflowed names are reported before the size checks of the visible ones.
            foreach (var name in z.Overflow)
                list.Add(new PosDesignWarning(PosDesignWarningKind.Overflow, name, z.Zone, null, false));
            foreach (var id in z.Visible)
            {
                if (!sizes.TryGetValue(id, out var s))
                    continue; // no measured size: nothing to test
                bool isMoney = money(id);
                if (SmallMm(touch, den, s.W, s.H, isMoney) is { } mm)
                    list.Add(new PosDesignWarning(PosDesignWarningKind.Small, id, z.Zone, mm, isMoney));
            }
        }
        return list;
    }

    /// <summary>The measured small-side in mm, only when below the floor.</summary>
    public static double? SmallMm(bool touch, double? dipPerMm,
        double widthDip, double heightDip, bool money)
    {
        // Elements of zero or negative size are skipped rather than reported as tiny.
        if (!touch || dipPerMm is not { } d || d <= 0 || widthDip <= 0 || heightDip <= 0)
            return null;
        double floor = money ? 12 : 9;
        // The value is rounded to 0.1 mm before comparing, so the reported number matches the
        // decision. The 1e-9 margin keeps an exact 9.0 from counting as below 9. Example: 34 dip
        // at 3.78 dip/mm is 8.99, rounds to 9.0, and passes.
        var mm = Math.Round(Math.Min(widthDip, heightDip) / d, 1);
        return mm + 1e-9 < floor ? mm : null;
    }

    /// <summary>Order first, overflow sorted apart, one zone alone: tested pure.</summary>
    /// <param name="zone">Die Zone.</param>
    /// <param name="order">Die Reihenfolge, unverändert.</param>
    /// <param name="onScreen">Ob ein Element auf dem Bildschirm steht; danach wird sortiert.</param>
    public static PosDesignZoneFit ZoneFit(string zone, IReadOnlyList<string> order,
        Func<string, bool> onScreen)
    {
        // Both lists keep the given order. onScreen runs twice per id and must answer the same
        // both times, or an id lands in both lists or in neither.
        return new PosDesignZoneFit(zone, [.. order.Where(onScreen)],
            [.. order.Where(id => !onScreen(id))]);
    }

    /// <summary>"Drawer (1 of 3 visible)": the count a button line shows.</summary>
    public static string ZoneCount(string template, PosDesignZoneFit fit) =>
        template.Replace("{shown}", fit.Shown.ToString(CultureInfo.InvariantCulture),
                StringComparison.Ordinal)
            .Replace("{total}", fit.Total.ToString(CultureInfo.InvariantCulture),
                StringComparison.Ordinal);

    /// <summary>The measured geometry of the live tree, checked target by target.</summary>
    public static IReadOnlyList<PosDesignUiProblem> Audit(IEnumerable<PosDesignUiTarget> targets,
        double width, double height, double minDip)
    {
        var list = new List<PosDesignUiProblem>();
        foreach (var t in targets)
        {
            // Zero-size targets are skipped entirely, including the size check.
            if (t.W <= 0 || t.H <= 0) continue;
            // Outside means no overlap with the window. Touching an edge counts as outside.
            bool outside = t.X >= width || t.Y >= height || t.X + t.W <= 0 || t.Y + t.H <= 0;
            // The 0.5 dip tolerance absorbs subpixel layout rounding.
            bool clipped = !outside
                && (t.X < -0.5 || t.Y < -0.5 || t.X + t.W > width + 0.5 || t.Y + t.H > height + 0.5);
            // Inside a scroller, a target that is out of view or clipped is not flagged, because
            // scrolling reaches it. Its size is still checked.
            if (outside && !t.InScroll) list.Add(new PosDesignUiProblem(t.AutomationId, "outside", t.W, t.H));
            else if (clipped && !t.InScroll)
                list.Add(new PosDesignUiProblem(t.AutomationId, "clipped", t.W, t.H));
            // With a 36 dip minimum, 35.6 passes and 35.4 is flagged.
            if (Math.Min(t.W, t.H) + 0.5 < minDip)
                list.Add(new PosDesignUiProblem(t.AutomationId, "small", t.W, t.H));
        }
        return list;
    }

    public static string Kebab(string id) => PosDesignEditRules.Kebab(id);
}
