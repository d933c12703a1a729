using System.Windows;
using System.Windows.Media;

namespace Garvora.Orders.Taking;

/// <summary>The ticket's look read from the application's theme resources by key.</summary>
public static class Res
{
    /// <summary>The theme brush under <paramref name="key"/>; the current text colour when the theme has none.</summary>
    public static Brush Brush(string key) =>
        Application.Current?.TryFindResource(key) as Brush ?? SystemColors.ControlTextBrush;

    /// <summary>The theme size (device-independent pixels) under <paramref name="key"/>; 0 when the theme has none.</summary>
    public static double Dp(string key) =>
        Application.Current?.TryFindResource(key) is double d && double.IsFinite(d) ? d : 0;
}
