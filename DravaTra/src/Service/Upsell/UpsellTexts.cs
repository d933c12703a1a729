using DravaTra.Money;

namespace DravaTra.Service.Upsell;

/// <summary>Texts of the upsell band. English by default; Russian built in.</summary>
public sealed record UpsellTexts
{
    public string Title { get; init; } = "Often ordered with it";

    public static UpsellTexts En { get; } = new();

    public static UpsellTexts Ru { get; } = new() { Title = "Часто берут вместе" };

    public static UpsellTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
