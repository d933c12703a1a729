/*
 * Record holding a tile frame's corner, containment, background, neutral and foreground settings.
 */
namespace DravaTra.App.Screens;

internal sealed record TileFrameLook(double? Corner, bool Contain, uint? Background,
    bool Neutral, uint Foreground);
