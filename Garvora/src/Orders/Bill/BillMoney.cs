using System.Globalization;

namespace Garvora.Orders.Bill;

/// <summary>Money of a bill: minor/major units by the currency's ISO-4217 exponent, and the amount as printed.</summary>
public static class BillMoney
{
    // Currencies whose exponent is not 2; every other code has two decimals.
    private static readonly Dictionary<string, int> Exponents = new(StringComparer.OrdinalIgnoreCase)
    {
        ["BHD"] = 3, ["BIF"] = 0, ["CLP"] = 0, ["DJF"] = 0, ["GNF"] = 0, ["HUF"] = 0, ["IQD"] = 3, ["ISK"] = 0,
        ["JOD"] = 3, ["JPY"] = 0, ["KMF"] = 0, ["KRW"] = 0, ["KWD"] = 3, ["LYD"] = 3, ["OMR"] = 3, ["PYG"] = 0,
        ["RWF"] = 0, ["TND"] = 3, ["TWD"] = 0, ["UGX"] = 0, ["VND"] = 0, ["VUV"] = 0, ["XAF"] = 0, ["XOF"] = 0, ["XPF"] = 0,
    };

    private static readonly Dictionary<string, string> Symbols = new(StringComparer.OrdinalIgnoreCase)
    {
        ["RUB"] = "₽", ["USD"] = "$", ["EUR"] = "€", ["GBP"] = "£", ["KZT"] = "₸", ["UAH"] = "₴", ["BYN"] = "Br",
        ["GEL"] = "₾", ["AMD"] = "֏", ["AZN"] = "₼", ["TRY"] = "₺", ["JPY"] = "¥", ["CNY"] = "¥", ["INR"] = "₹",
        ["ILS"] = "₪", ["KRW"] = "₩", ["PLN"] = "zł", ["UZS"] = "сўм", ["KGS"] = "сом", ["THB"] = "฿", ["VND"] = "₫",
    };

    /// <summary>Decimal places of the currency (2 for unknown codes).</summary>
    public static int Exponent(string? currency) =>
        currency is not null && Exponents.TryGetValue(currency.Trim(), out var e) ? e : 2;

    /// <summary>Minor units to a major amount: 12345 RUB → 123.45.</summary>
    public static double FromMinor(long minor, string? currency) => minor / Math.Pow(10, Exponent(currency));

    /// <summary>A major amount to whole minor units, rounded half away from zero.</summary>
    public static long ToMinor(double amount, string? currency) =>
        (long)Math.Round(amount * Math.Pow(10, Exponent(currency)), MidpointRounding.AwayFromZero);

    /// <summary>The currency's sign (₽, $, €); the code itself where no sign is known.</summary>
    public static string Symbol(string? currency) =>
        string.IsNullOrWhiteSpace(currency) ? "" : Symbols.TryGetValue(currency.Trim(), out var s) ? s : currency.Trim().ToUpperInvariant();

    /// <summary>An amount as printed on a bill: grouped thousands, the currency's decimals, its sign after a space.</summary>
    public static string Format(double amount, string? currency)
    {
        var exp = Exponent(currency);
        var nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        nf.NumberGroupSeparator = "\u00A0";
        var text = Math.Round(amount, exp, MidpointRounding.AwayFromZero).ToString("N" + exp, nf);
        var sym = Symbol(currency);
        return sym.Length == 0 ? text : text + "\u00A0" + sym;
    }

    /// <summary>A minor-unit amount formatted for display.</summary>
    public static string ToDisplay(long minor, string? currency) => Format(FromMinor(minor, currency), currency);
}
