namespace Garvora.UI.Theme;

/// <summary>A view of the scheme: pixels per cell and the pixel offset of cell (0, 0).</summary>
public readonly record struct FloorView(double Scale, double OffsetX, double OffsetY);
