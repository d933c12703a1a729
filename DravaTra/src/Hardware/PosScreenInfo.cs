namespace DravaTra.Hardware;

/// <summary>
/// One monitor in pixels with its scale and DPI (null when unknown), whether it has touch (null: unknown), whether
/// it is the primary, its role (<c>cashier</c>, <c>customer</c>, <c>free</c>) and its diagonal in inches when known.
/// </summary>
public sealed record PosScreenInfo(
    int Width, int Height, double? Scale, double? Dpi, bool? Touch, bool Primary, string Role, double? Diagonal);
