using System.Globalization;

namespace DravaTra.App.Ui;

/// <summary>Shared settings for the numbers views print.</summary>
public static class ViewExtensions
{
    /// <summary>
    /// Counts on screen are written in the invariant culture, like the fractional quantities beside
    /// them, so a ticket reads the same whatever the system culture is.
    /// </summary>
    public static readonly IFormatProvider Format = CultureInfo.InvariantCulture;
}
