using System;

namespace DravaTra.App.Design.Shell;

// The Design Mode surface: the boxes WPF reports for devices, in its own root coordinates,
// and the surfaces they belong to — so hit-testing and bounds are provable without a window.

// One device WPF reported, in its own root coordinates.
public readonly record struct PosDesignBox(double X, double Y, double W, double H)
{
    public double Right => X + W;
    public double Bottom => Y + H;
    public double CenterX => X + W / 2;
    public double CenterY => Y + H / 2;
    public bool Empty => W <= 0 || H <= 0;

    public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;

    public PosDesignBox Union(PosDesignBox o) => Empty ? o : o.Empty ? this
        : FromEdges(Math.Min(X, o.X), Math.Min(Y, o.Y), Math.Max(Right, o.Right), Math.Max(Bottom, o.Bottom));

    public PosDesignBox Inflate(double d) => new(X - d, Y - d, W + 2 * d, H + 2 * d);

    public static PosDesignBox FromEdges(double l, double t, double r, double b) =>
        new(l, t, Math.Max(0, r - l), Math.Max(0, b - t));
}

public sealed record PosDesignSurface(string Id, string Zone, int Index, PosDesignBox Box, string AutomationId);
