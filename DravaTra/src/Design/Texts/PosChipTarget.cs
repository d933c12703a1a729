namespace DravaTra.Design.Texts;

/// <summary>The size of the sale screen's chips.</summary>
public static class PosChipTarget
{
    /// <summary>
    /// The chip height in DIPs for a screen of this size: 48 with touch and 36 with a mouse, 4 less on a screen whose
    /// short side is under 700 DIPs and 4 more from 1400 on.
    /// </summary>
    public static double Chip(bool touch, double screenWidth, double screenHeight)
    {
        var size = touch ? 48d : 36d;
        var shortSide = Math.Min(screenWidth, screenHeight);
        return shortSide <= 0 ? size : shortSide < 700 ? size - 4 : shortSide >= 1400 ? size + 4 : size;
    }
}
