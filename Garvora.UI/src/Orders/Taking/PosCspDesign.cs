using System.Windows;

namespace Garvora.Orders.Taking;

/// <summary>Column widths of a ticket line's action rail: the column that takes the rest of the row, and the ones sized to their cell.</summary>
public static class PosCspDesign
{
    public static GridLength Fill { get; } = new(1, GridUnitType.Star);

    public static GridLength Fixed { get; } = GridLength.Auto;
}
