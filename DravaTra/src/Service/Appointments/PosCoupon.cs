namespace DravaTra.Service.Appointments;

/// <summary>Promo codes as the cashier types them.</summary>
public static class PosCoupon
{
    /// <summary>
    /// The code without spaces, upper-cased; letters, digits, "-" and "_" only, 3–32 characters. Null when it cannot be a
    /// code (so the apply button stays off).
    /// </summary>
    public static string? Normalize(string? code)
    {
        var s = string.Concat((code ?? "").Where(c => !char.IsWhiteSpace(c))).ToUpperInvariant();
        return s.Length is >= 3 and <= 32 && s.All(c => char.IsLetterOrDigit(c) || c is '-' or '_') ? s : null;
    }
}
