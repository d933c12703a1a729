using System.Globalization;

namespace DravaTra.Data;

/// <summary>Screen diagonals typed by hand: the common sizes offered, and how a diagonal is written and read (5–100 inches).</summary>
public static class PosScreenDiag
{
    public const double Min = 5, Max = 100;

    /// <summary>The sizes offered as presets, in inches.</summary>
    public static IReadOnlyList<double> Common { get; } = [7, 8, 10.1, 11.6, 12.1, 13.3, 14, 15, 15.6, 17, 18.5, 21.5, 23.8, 27, 32];

    /// <summary>Inches with at most one decimal: "15.6", "14".</summary>
    public static string Format(double inches) => Math.Round(inches, 1).ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>What was typed ("15,6", "15.6\"", "15.6 in") as inches; null when it is not a diagonal of 5 to 100 inches.</summary>
    public static double? Parse(string? text)
    {
        var t = (text ?? "").Trim().TrimEnd('"', '″', ' ').Replace(',', '.');
        if (t.EndsWith("in", StringComparison.OrdinalIgnoreCase)) t = t[..^2].TrimEnd();
        return double.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) && v is >= Min and <= Max
            ? Math.Round(v, 1) : null;
    }
}
