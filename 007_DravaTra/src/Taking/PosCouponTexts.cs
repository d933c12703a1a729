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

    public static PosCouponTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosCouponTexts En = new();

    private static readonly PosCouponTexts Ru = new()
    {
        Label = "Промокод", FieldLabel = "Промокод", ApplyButton = "Применить", BrowserLabel = "Действующие акции", RedeemedHeader = "Применено",
        ChangedBeforeResult = "Чек изменился, пока код проверялся; примените его снова.", Done = "Готово",
    };
}
