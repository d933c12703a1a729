namespace Garvora.UI.Theme;

/// <summary>Surface colours of a screen theme for one mode, as 0xRRGGBB.</summary>
public sealed record PosScreenPalette(uint Surface, uint Panel, uint StripBg, uint Border, uint Text, uint Muted);

/// <summary>
/// A screen's own theme: its accent and optional light and dark palettes, plus the colour
/// arithmetic used to apply it (mixing, readable ink on a fill, an accent that reads on a surface).
/// </summary>
public sealed record PosScreenTheme(uint Accent, PosScreenPalette? Light, PosScreenPalette? Dark)
{
    /// <summary>The palette for the mode; null when the theme sets none for it.</summary>
    public PosScreenPalette? PaletteFor(bool dark) => dark ? Dark : Light;

    /// <summary>
    /// <paramref name="from"/> moved toward <paramref name="to"/> by <paramref name="amount"/>
    /// (0 keeps it, 1 gives <paramref name="to"/>), per channel, as 0xRRGGBB.
    /// </summary>
    public static uint Mix(uint from, uint to, double amount)
    {
        amount = Math.Clamp(amount, 0, 1);
        uint Channel(int shift)
        {
            var a = (from >> shift) & 0xFF;
            var b = (to >> shift) & 0xFF;
            return (uint)Math.Round(a + (b - (double)a) * amount) << shift;
        }
        return Channel(16) | Channel(8) | Channel(0);
    }

    /// <summary>WCAG relative luminance of 0xRRGGBB.</summary>
    public static double Luminance(uint rgb)
    {
        static double Lin(uint c)
        {
            var s = c / 255.0;
            return s <= 0.03928 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Lin((rgb >> 16) & 0xFF) + 0.7152 * Lin((rgb >> 8) & 0xFF) + 0.0722 * Lin(rgb & 0xFF);
    }

    /// <summary>WCAG contrast ratio of two colours (1 to 21).</summary>
    public static double Contrast(uint a, uint b)
    {
        double la = Luminance(a), lb = Luminance(b);
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    /// <summary>Ink for text on a fill: black or white, whichever contrasts more.</summary>
    public static uint OnAccent(uint fill) => Contrast(fill, 0x000000) >= Contrast(fill, 0xFFFFFF) ? 0x000000u : 0xFFFFFFu;

    /// <summary>
    /// The accent darkened (on a light surface) or lightened (on a dark one) in 10 % steps until it
    /// reaches 3:1 against the surface, the minimum for large text and controls.
    /// </summary>
    public static uint ReadableAccent(uint accent, uint surface)
    {
        accent &= 0xFFFFFF;
        var toward = Luminance(surface & 0xFFFFFF) > 0.5 ? 0x000000u : 0xFFFFFFu;
        for (var step = 0; step < 10 && Contrast(accent, surface & 0xFFFFFF) < 3; step++)
        {
            accent = Mix(accent, toward, 0.1);
        }
        return accent;
    }
}
