/*
 * Holds the wording of the cash + card split, with English defaults and a shared second instance
 * that ForLocale picks by the locale's language key. SplitBalanced, SplitOver and SplitRemaining
 * match the three outcomes of PosMixed.Status. These texts have no placeholder, so the amount of
 * Over or Remaining has to be shown beside them.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the cash + card split on the payment sheet.</summary>
public sealed record PosMixedTexts
{
    public string SplitPayment { get; init; } = "Cash + card";
    /// <summary>
    /// Matches PosMixed.Tender: until the cashier types the card field, the card part is the due
    /// less the cash.
    /// </summary>
    public string SplitHint { get; init; } = "Type the cash taken; the card takes the rest.";
    public string SplitCash { get; init; } = "Cash";
    public string SplitCard { get; init; } = "Card";
    public string SplitBalanced { get; init; } = "The split matches the total";
    public string SplitOver { get; init; } = "Over the total by";
    public string SplitRemaining { get; init; } = "Still to split";
    public string SplitMismatch { get; init; } = "Cash and card must add up to the total.";
    public string SplitCardOver { get; init; } = "The card part is more than the total.";
    public string SplitConfirm { get; init; } = "Pay cash + card";

    public static PosMixedTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosMixedTexts En = new();

    private static readonly PosMixedTexts Ru = new()
    {
        SplitPayment = "Наличные + карта", SplitHint = "Введите полученные наличные; остаток пойдёт на карту.", SplitCash = "Наличные",
        SplitCard = "Карта", SplitBalanced = "Сумма совпадает с итогом", SplitOver = "Больше итога на", SplitRemaining = "Осталось распределить",
        SplitMismatch = "Наличные и карта должны дать итог.", SplitCardOver = "Часть по карте больше итога.", SplitConfirm = "Оплатить наличными + картой",
    };
}
