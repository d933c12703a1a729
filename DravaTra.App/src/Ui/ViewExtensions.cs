using System.Globalization;
using System.Windows;

namespace DravaTra.App.Ui;

/// <summary>Shared settings for the numbers views print, and building a view in place.</summary>
public static class ViewExtensions
{
    /// <summary>
    /// Counts on screen are written in the invariant culture, like the fractional quantities beside
    /// them, so a ticket reads the same whatever the system culture is.
    /// </summary>
    public static readonly IFormatProvider Format = CultureInfo.InvariantCulture;

    /// <summary>Runs <paramref name="configure"/> on the element and returns it, so a view is set up where it is built.</summary>
    public static T With<T>(this T element, Action<T> configure) where T : FrameworkElement
    {
        configure(element);
        return element;
    }
}
