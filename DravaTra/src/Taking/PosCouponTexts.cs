/*
 * Holds the cashier's wording for promo codes as one record with English defaults, plus a second
 * shared instance that sets its own value for each text. ForLocale picks one of the two by the
 * locale's language key. ReasonText turns the server's refusal code into one of the four Invalid
 * texts, so callers never show the raw code.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of promo codes on the ticket.</summary>
public sealed record PosCouponTexts
{
    public string Label { get; init; } = "Promo code";
    public string FieldLabel { get; init; } = "Promo code";
    public string ApplyButton { get; init; } = "Apply";
    public string BrowserLabel { get; init; } = "Active promotions";
    public string RedeemedHeader { get; init; } = "Applied";
    public string ChangedBeforeResult { get; init; } = "The ticket changed while the code was checked; apply it again.";
    public string Done { get; init; } = "Done";
    public string Remove { get; init; } = "Remove the code";
    public string Unavailable { get; init; } = "Promo codes cannot be checked now; try again later.";
    /// <summary>
    /// ReasonText falls back to this for any refusal code it does not list, null included.
    /// </summary>
    public string InvalidCode { get; init; } = "This code is not valid.";
    public string InvalidExpired { get; init; } = "The code has expired.";
    /// <summary>
    /// ReasonText returns this for both "used" and "already_used".
    /// </summary>
    public string InvalidUsed { get; init; } = "The code has already been used.";
    public string InvalidMinOrder { get; init; } = "The order is below the code's minimum.";

    /// <summary>The cashier's text of the server's refusal code; the general one for an unknown code.</summary>
    public string ReasonText(string? reason) => reason switch
    {
        "expired" => InvalidExpired,
        "used" or "already_used" => InvalidUsed,
        "min_order" => InvalidMinOrder,
        _ => InvalidCode,
    };

    public static PosCouponTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosCouponTexts En = new();

    /// <summary>
    /// A property left out of this initializer would keep its English default, since the record's
    /// initializers run first.
    /// </summary>
    private static readonly PosCouponTexts Ru = new()
    {
        Label = "Промокод", FieldLabel = "Промокод", ApplyButton = "Применить", BrowserLabel = "Действующие акции", RedeemedHeader = "Применено",
        ChangedBeforeResult = "Чек изменился, пока код проверялся; примените его снова.", Done = "Готово",
        Remove = "Убрать код", Unavailable = "Промокоды сейчас не проверить; попробуйте позже.", InvalidCode = "Код недействителен.",
        InvalidExpired = "Срок действия кода истёк.", InvalidUsed = "Код уже использован.",
        InvalidMinOrder = "Сумма заказа меньше минимальной для кода.",
    };
}
