namespace Garvora.Orders.Logic;

/// <summary>
/// The coupon codes offered as buttons in the discount window: the codes last loaded for the ticket's location (the
/// order controller puts them here each time it reads that location's coupon file). Empty until a set is loaded.
/// </summary>
public static class PosCouponPalette
{
    private static volatile IReadOnlyList<string> _codes = [];

    /// <summary>The codes shown, in the file's order.</summary>
    public static IReadOnlyList<string> Codes => _codes;

    /// <summary>Shows <paramref name="codes"/> (blank and repeated ones dropped); null clears the palette.</summary>
    public static void Show(IEnumerable<string>? codes) =>
        _codes = codes is null ? [] : [.. codes.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c.Trim()).Distinct(StringComparer.OrdinalIgnoreCase)];
}
