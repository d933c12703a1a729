using System.Globalization;

namespace DravaTra.Scale;

/// <summary>The weigh sheet's manual entry and figures: kilograms with at most three decimals, up to <see cref="MaxKg"/>.</summary>
public static class PosWeighInput
{
    public const double MaxKg = 999.999;

    /// <summary>Grams as the sheet shows them: <c>1.250 kg</c>.</summary>
    public static string Display(int grams) => (grams / 1000.0).ToString("0.000", CultureInfo.InvariantCulture) + " kg";

    /// <summary>A typed weight in kilograms (comma or point); null when empty, not a number, zero, over the maximum or finer than a gram.</summary>
    public static double? ParseKg(string? text)
    {
        var s = text?.Trim().Replace(',', '.');
        if (string.IsNullOrEmpty(s) || !double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var kg)) return null;
        var dot = s.IndexOf('.');
        if (dot >= 0 && s.Length - dot - 1 > 3) return null;
        return kg is > 0 and <= MaxKg ? kg : null;
    }

    /// <summary>The entry after a keypad key: a digit, <c>dot</c> or <c>back</c>; a key that would make the entry invalid is ignored.</summary>
    public static string Press(string current, string key)
    {
        if (key == "back") return current.Length > 0 ? current[..^1] : current;
        if (key == "dot") return current.Contains('.') || current.Contains(',') ? current : current.Length == 0 ? "0." : current + ".";
        if (key.Length != 1 || !char.IsAsciiDigit(key[0])) return current;
        var next = current == "0" ? key : current + key;
        var sep = next.IndexOfAny(['.', ',']);
        if (sep >= 0 && next.Length - sep - 1 > 3) return current;
        return (sep < 0 ? next.Length : sep) > 3 ? current : next;
    }

    /// <summary>Kilograms as entry text: <c>0.25</c>, <c>1</c>.</summary>
    public static string TextOf(double kg) => Math.Round(kg, 3).ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>The line's price: weight × price per kilogram, to the cent.</summary>
    public static double Total(double kg, double pricePerKg) => Math.Round(kg * pricePerKg, 2, MidpointRounding.AwayFromZero);
}
