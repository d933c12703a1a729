/*
 * Holds the split-by-guest dialog's two messages as an immutable record with one shared English
 * and one shared Russian instance.
 */
using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>Wording of the split-by-guest dialog.</summary>
public sealed record PosSplitBillTexts
{
    public string NoGuests { get; init; } = "No line is assigned to a guest yet.";
    public string Shared { get; init; } = "Lines without a guest are paid with the rest of the bill.";

    /// <summary>
    /// Any language key other than "ru" gets the English instance.
    /// </summary>
    public static PosSplitBillTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosSplitBillTexts En = new();

    private static readonly PosSplitBillTexts Ru = new()
    {
        NoGuests = "Ни одна позиция ещё не назначена гостю.",
        Shared = "Позиции без гостя оплачиваются вместе с остатком счёта.",
    };
}
