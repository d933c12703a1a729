namespace DravaTra.Display;

/// <summary>A monitor of this computer: its device name, position and size in screen pixels, whether it is the primary one and whether a touch digitizer is on it.</summary>
public sealed record PosMonitor(string Id, int X, int Y, int Width, int Height, bool Primary, bool Touch)
{
    public int CenterX => X + Width / 2;

    public int CenterY => Y + Height / 2;
}
