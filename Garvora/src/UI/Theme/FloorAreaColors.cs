namespace Garvora.UI.Theme;

/// <summary>Colours (0xRRGGBB) of a multi-area hall: the street around the zones and the fill and edge of indoor and outdoor zones.</summary>
public sealed record FloorAreaColors(uint Street, uint IndoorFill, uint IndoorStroke, uint OutdoorFill, uint OutdoorStroke)
{
    private const uint Green = 0x22C55E;

    /// <summary>Light themes: zones on the surface colour, the street a shade darker.</summary>
    public static FloorAreaColors Light(uint surface) => new(
        PosScreenTheme.Mix(surface, 0x000000, 0.06), surface, 0x9CA3AF,
        PosScreenTheme.Mix(surface, Green, 0.12), PosScreenTheme.Mix(Green, 0x000000, 0.15));

    /// <summary>Dark themes: the street in the panel colour, zones on the surface, edges in the theme's neutrals.</summary>
    public static FloorAreaColors Dark(uint panel, uint surface, uint borderStrong, uint muted) => new(
        panel, surface, borderStrong, PosScreenTheme.Mix(surface, Green, 0.10), PosScreenTheme.Mix(muted, Green, 0.4));
}
