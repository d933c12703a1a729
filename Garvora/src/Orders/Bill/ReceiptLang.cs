namespace Garvora.Orders.Bill;

/// <summary>Which languages a guest's paper is printed in: the primary one and an optional second one.</summary>
public static class ReceiptLang
{
    /// <summary>The paper's languages; <see cref="Second"/> is null for single-language paper.</summary>
    public sealed record Langs(string Primary, string? Second);

    /// <summary>The location's own guest-paper language, null when it has none.</summary>
    public static string? GuestPrimary(Garvora.Core.Models.LocationInfo? location) =>
        Clean(location?.Language);

    /// <summary>The cashier's language first, with the location's second receipt language when it differs.</summary>
    public static Langs Defaults(string locale, string? second) => Make(locale, second);

    /// <summary>
    /// Languages of an order's bill: the guest's language (chosen or the order's) wins, then the location's
    /// paper language, then the cashier's; the second receipt language is added when it differs.
    /// </summary>
    public static Langs ForBill(string? locationPrimary, string? guest, string? second, string locale) =>
        Make(Clean(guest) ?? Clean(locationPrimary) ?? locale, second);

    /// <summary>The paper captions: single-language as they are, else each caption in both languages.</summary>
    public static PrecheckText PaperText(Langs langs, Func<string, PrecheckText> textFor)
    {
        var a = textFor(langs.Primary);
        if (langs.Second is null) return a;
        var b = textFor(langs.Second);
        return new PrecheckText(
            DualBlock(a.Title, b.Title)!, DualBlock(a.OrderLabel, b.OrderLabel)!, DualBlock(a.TableLabel, b.TableLabel)!,
            DualBlock(a.DateLabel, b.DateLabel)!, DualBlock(a.Subtotal, b.Subtotal)!, DualBlock(a.Discount, b.Discount)!,
            DualBlock(a.ServiceFee, b.ServiceFee)!, DualBlock(a.DeliveryFee, b.DeliveryFee)!, DualBlock(a.Tip, b.Tip)!,
            DualBlock(a.Total, b.Total)!, DualBlock(a.PaperNotFiscal, b.PaperNotFiscal)!,
            a.ReasonNoPrinter, a.ReasonRegisterNoText, a.ReasonNoBridge, a.ReasonOffline,
            DualBlock(a.PackagingFee, b.PackagingFee)!, a.ReasonTargetMissing);
    }

    /// <summary>A caption in both languages ("Итого / Total"); only the first when the second is missing or the same.</summary>
    public static string? DualBlock(string? first, string? second) =>
        string.IsNullOrWhiteSpace(second) || string.Equals(first, second, StringComparison.Ordinal) ? first
        : string.IsNullOrWhiteSpace(first) ? second
        : first + " / " + second;

    private static Langs Make(string primary, string? second)
    {
        var s = Clean(second);
        return new Langs(primary, s is null || string.Equals(s, primary, StringComparison.OrdinalIgnoreCase) ? null : s);
    }

    private static string? Clean(string? lang) => string.IsNullOrWhiteSpace(lang) ? null : lang.Trim();
}
