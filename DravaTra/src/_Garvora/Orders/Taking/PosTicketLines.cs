using DravaTra.Catalog;

namespace Garvora.Orders.Taking;

/// <summary>How the ticket's lines are drawn: compact rows and the size of their stepper keys.</summary>
public static class PosTicketLines
{
    /// <summary>The smallest key a finger hits reliably, in device-independent pixels.</summary>
    public const double MinTarget = 44;

    /// <summary>Compact rows when the screen is compact now or the site sets a narrow ticket column.</summary>
    public static bool Compact(PosViewSettings view, bool compactNow) =>
        compactNow || view.Geometry.TicketWidth == PosTakingGeometry.Width.Narrow;

    /// <summary>The stepper key's edge: the theme's step size, never under <see cref="MinTarget"/>.</summary>
    public static double TargetDip(double step) => double.IsFinite(step) ? Math.Max(MinTarget, step) : MinTarget;
}
