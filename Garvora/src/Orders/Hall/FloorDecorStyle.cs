namespace Garvora.Orders.Hall;

/// <summary>How a decor element of the scheme (wall, plant, stairs) is painted: RGB fill and stroke, dashes, ellipse, stair steps, invisible.</summary>
public sealed record FloorDecorStyle(uint Fill, uint? Stroke, bool Dashed = false, bool Ellipse = false, int Steps = 1, bool Transparent = false);
