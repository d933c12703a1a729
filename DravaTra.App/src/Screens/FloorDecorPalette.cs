using System;
using Garvora.Orders.Hall;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

/// <summary>Admin-decor room colors rendered for a theme. In dark mode decor keeps its hue
/// but is blended into the theme's panel color; walls take the theme's strong border color,
/// and stairs and elevators take the muted text color as their stroke. Light mode returns
/// the saved style unchanged, and transparent fills remain transparent.</summary>
internal readonly record struct FloorDecorPalette(
    bool Dark,
    uint Panel,
    uint Muted,
    uint BorderStrong)
{
    /// <summary>How strongly a solid floor decor fill leans onto the theme's panel color in
    /// dark mode; 0.72 keeps the family readable while becoming obviously part of the UI.</summary>
    public const double DarkMix = 0.72;

    /// <summary>
    /// Masking with 0x00FFFFFF drops the top byte, so Mix and the wall fill only ever see 0xRRGGBB
    /// values.
    /// </summary>
    public static FloorDecorPalette Of(DravaTraTheme theme) => new(
        Dark: theme.Base == "dark",
        Panel: theme.BgPanel & 0x00FFFFFF,
        Muted: theme.TextMuted & 0x00FFFFFF,
        BorderStrong: theme.BorderStrong & 0x00FFFFFF);

    /// <summary>The decor style as it should be painted for this theme; an identity result
    /// means the saved style is rendered unchanged (light mode, or a transparent fill).</summary>
    public FloorDecorStyle Style(FloorDecorStyle st, string kind)
    {
        if (!Dark || st.Transparent)
            return st;

        // Walls take the theme's strong neutral border color.
        if (kind == "wall")
            return st with { Fill = BorderStrong };

        // Only stairs and elevators swap their stroke; all other decor keeps its saved stroke,
        // even when that is null.
        uint? stroke = kind is "stairs" or "elevator" ? Muted : st.Stroke;
        return st with { Fill = Mix(st.Fill, Panel, DarkMix), Stroke = stroke };
    }

    /// <summary>Mixes two 0xRRGGBB colors channel by channel, each result rounded and
    /// masked to a byte.</summary>
    public static uint Mix(uint a, uint b, double t)
    {
        uint Ch(int shift)
        {
            uint from = (a >> shift) & 0xFF;
            uint to = (b >> shift) & 0xFF;
            // With from 0x00, to 0xFF and t 0.72, the channel is 255 × 0.72 = 183.6, which rounds
            // to 184 (0xB8). Math.Round rounds exact halves to even. A t of 0 gives a and a t of 1
            // gives b.
            return (uint)Math.Round(from + ((double)to - from) * t) & 0xFF;
        }

        return (Ch(16) << 16) | (Ch(8) << 8) | Ch(0);
    }
}
