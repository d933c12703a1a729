using System.Text.Json.Nodes;
using Garvora.Core;

namespace DravaTra.Paper;

/// <summary>
/// ISO-4217 minor-unit helpers — currencies that are not listed carry two decimal places.
/// </summary>
public static class PaperMoney
{
    /// <summary>
    /// Only codes whose exponent is not 2 are listed. Keys match ordinally after trimming and
    /// upper-casing, so " jpy" finds JPY (0).
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> AppMinorUnits = new Dictionary<string, int>(StringComparer.Ordinal)
    {
        ["BHD"] = 3, ["BIF"] = 0, ["CLF"] = 4, ["CLP"] = 0, ["DJF"] = 0, ["GNF"] = 0, ["HUF"] = 0, ["IQD"] = 3,
        ["ISK"] = 0, ["JOD"] = 3, ["JPY"] = 0, ["KMF"] = 0, ["KRW"] = 0, ["KWD"] = 3, ["LYD"] = 3, ["OMR"] = 3,
        ["PYG"] = 0, ["RWF"] = 0, ["TND"] = 3, ["TWD"] = 0, ["UGX"] = 0, ["UYI"] = 0, ["UYW"] = 4, ["VND"] = 0,
        ["VUV"] = 0, ["XAF"] = 0, ["XOF"] = 0, ["XPF"] = 0,
    };

    /// <summary>ISO-4217 minor-unit exponent for an alphabetic currency code — unknown codes get 2.</summary>
    public static int MinorUnitsOf(string currency) =>
        AppMinorUnits.TryGetValue((currency ?? "").Trim().ToUpperInvariant(), out var digits) ? digits : 2;

    /// <summary>Converts a major-unit amount to integer minor units of the currency.</summary>
    public static long ToMinorUnits(double major, string currency) =>
        (long)Js.Round(major * Math.Pow(10, MinorUnitsOf(currency)));

    /// <summary>
    /// Returns the trimmed upper-case code only when it is exactly three ASCII letters. For
    /// example, " usd" gives "USD" and "US1" gives null.
    /// </summary>
    public static string? IsoCurrency(JsonNode? raw)
    {
        var c = (Js.RawString(raw))?.Trim().ToUpperInvariant() ?? "";
        return c.Length == 3 && c.All(ch => ch is >= 'A' and <= 'Z') ? c : null;
    }
}
