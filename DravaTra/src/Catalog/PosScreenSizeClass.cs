using System.Globalization;

namespace DravaTra.Catalog;

/// <summary>
/// A screen size class (phone … monitor) with its diagonal range in inches. The class drives touch target sizes and
/// how much of the taking screen fits.
/// </summary>
public sealed record PosScreenSizeClass(string Id, double MinIn, double MaxIn, double TypicalIn)
{
    /// <summary>The range as people read it: «10–13″».</summary>
    public string Label => MaxIn >= 100
        ? Inches(MinIn) + "″+"
        : Inches(MinIn) + "–" + Inches(MaxIn) + "″";

    public static IReadOnlyList<PosScreenSizeClass> All { get; } =
    [
        new("phone", 0, 7, 6.1),
        new("small-tablet", 7, 10, 8),
        new("tablet", 10, 13, 11),
        new("terminal", 13, 17, 15.6),
        new("monitor", 17, 100, 23.8),
    ];

    /// <summary>The ids a register can pick, <c>auto</c> first.</summary>
    public static IReadOnlyList<string> Choices { get; } = ["auto", .. All.Select(c => c.Id)];

    /// <summary>The class with this id; null for <c>auto</c>, null or an unknown id.</summary>
    public static PosScreenSizeClass? ById(string? id) => All.FirstOrDefault(c => c.Id == id);

    /// <summary>The class a diagonal falls in; null outside 5–100 inches (no sane screen).</summary>
    public static PosScreenSizeClass? Of(double diagonalIn) =>
        diagonalIn is < 5 or > 100 || double.IsNaN(diagonalIn) ? null : All.First(c => diagonalIn < c.MaxIn || c == All[^1]);

    /// <summary>DIPs per millimetre of a screen with this diagonal and pixel size at this scale; null without pixels.</summary>
    public static double? DipPerMm(double diagonalIn, int pxW, int pxH, double scale)
    {
        if (diagonalIn <= 0 || pxW <= 0 || pxH <= 0) return null;
        var s = scale > 0 ? scale : 1;
        var diagDip = Math.Sqrt((double)pxW * pxW + (double)pxH * pxH) / s;
        return diagDip / (diagonalIn * 25.4);
    }

    /// <summary>
    /// The density a touch desktop at least has when its diagonal is unknown: a touch screen of this DIP size is
    /// assumed no larger than a 24″ monitor, so targets never shrink below what a finger needs. Null without size or
    /// without touch.
    /// </summary>
    public static double? DesktopTouchBoundDipPerMm(double longDip, double shortDip, bool touch)
    {
        if (!touch || longDip <= 0 || shortDip <= 0) return null;
        return Math.Sqrt(longDip * longDip + shortDip * shortDip) / (24 * 25.4);
    }

    /// <summary>
    /// A guess from the DIP size alone: short side under 600 is a phone, under 800 a small tablet, …; null when the
    /// size is unknown.
    /// </summary>
    public static PosScreenSizeClass? Estimate(double shortDip, double longDip, bool touch)
    {
        if (shortDip <= 0 || longDip <= 0) return null;
        if (shortDip < 600) return ById("phone")!;
        if (shortDip < 800) return ById("small-tablet")!;
        if (touch && longDip < 1400) return ById("tablet")!;
        return ById(touch ? "terminal" : "monitor")!;
    }

    /// <summary>
    /// The class in force, in this order: a hand-typed diagonal (the class it falls in; its density follows from the
    /// diagonal, <see cref="PosScreenSizeSource.PickedClass"/>), the monitor's own diagonal
    /// (<see cref="PosScreenSizeSource.FromPassportDiag"/>), the class the register picked
    /// (<see cref="PosScreenSizeSource.Manual"/>), the estimate from the DIP size (<see cref="PosScreenSizeSource.Bound"/>);
    /// with nothing known the terminal class stands as <see cref="PosScreenSizeSource.Fallback"/>.
    /// </summary>
    public static PosScreenSize Resolve(double? manualIn, double? passportIn, string? picked, PosScreenSizeClass? estimate)
    {
        if (manualIn is { } m && Of(m) is { } byManual)
            return new PosScreenSize(byManual, PosScreenSizeSource.PickedClass, m, true);
        if (passportIn is { } p && Of(p) is { } byPassport)
            return new PosScreenSize(byPassport, PosScreenSizeSource.FromPassportDiag, p, false);
        if (ById(picked) is { } chosen)
            return new PosScreenSize(chosen, PosScreenSizeSource.Manual, null, false);
        return estimate is null
            ? new PosScreenSize(ById("terminal")!, PosScreenSizeSource.Fallback, null, false)
            : new PosScreenSize(estimate, PosScreenSizeSource.Bound, null, false);
    }

    /// <summary>
    /// The monitor's own class and the picked class when they disagree (a 24″ monitor set to «phone»); null when they
    /// agree, when either is unknown or when nothing is picked.
    /// </summary>
    public static (PosScreenSizeClass Device, PosScreenSizeClass Chosen)? Conflict(double? passportIn, string? choice)
    {
        if (passportIn is not { } p || Of(p) is not { } device || ById(choice) is not { } chosen) return null;
        return device.Id == chosen.Id ? null : (device, chosen);
    }

    private static string Inches(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
}
