namespace Garvora.UI.Theme;

/// <summary>An axis-aligned box in scheme cells, from (X0, Y0) to (X1, Y1).</summary>
public readonly record struct FloorRect(double X0, double Y0, double X1, double Y1)
{
    public double Width => X1 - X0;
    public double Height => Y1 - Y0;
    public bool IsEmpty => Width <= 0 || Height <= 0;
}
