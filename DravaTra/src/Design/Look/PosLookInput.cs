using DravaTra.Catalog;

namespace DravaTra.Design.Look;

/// <summary>
/// What a look is resolved against on this screen: touch input, the screen's DIPs per millimetre (null: unknown), its
/// size class and the theme's large flag.
/// </summary>
public sealed record PosLookInput(bool Touch, double? DipPerMm, PosScreenSizeClass Class, bool Large)
{
    /// <summary>The smallest target a finger needs, in millimetres: 12 for money, 9 otherwise.</summary>
    public static double FloorMm(bool money) => money ? 12 : 9;

    /// <summary>
    /// The smallest target height in DIPs: with touch, the millimetre floor at this screen's density (44/56 DIPs when
    /// the density is unknown); with a mouse, 28 DIPs.
    /// </summary>
    public double Floor(bool money) => !Touch ? 28
        : DipPerMm is > 0 and var d ? Math.Ceiling(FloorMm(money) * d) : money ? 56 : 44;
}
