namespace Garvora.UI.Theme;

/// <summary>An axis-aligned box in scheme cells, from (X0, Y0) to (X1, Y1).</summary>
public readonly record struct FloorRect(double X0, double Y0, double X1, double Y1)
{
    public double Width => X1 - X0;
    public double Height => Y1 - Y0;
    public bool IsEmpty => Width <= 0 || Height <= 0;
}

/// <summary>A view of the scheme: pixels per cell and the pixel offset of cell (0, 0).</summary>
public readonly record struct FloorView(double Scale, double OffsetX, double OffsetY);

/// <summary>A named zone of a multi-area hall, in scheme cells; outdoor zones are drawn as terraces.</summary>
public sealed record FloorArea(string Id, string? Name, double X, double Y, double W, double H, bool IsOutdoor);
