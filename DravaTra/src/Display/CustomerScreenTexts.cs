using DravaTra.Money;

namespace DravaTra.Display;

/// <summary>The customer screen's own words: the thank-you, the savings line (<c>{amount}</c>) and "to pay". English by default; Russian built in.</summary>
public sealed record CustomerScreenTexts(string Thanks, string Saved, string ToPay)
{
    private static readonly CustomerScreenTexts En = new("Thank you!", "You saved {amount}", "To pay");

    private static readonly CustomerScreenTexts Ru = new("Спасибо!", "Вы сэкономили {amount}", "К оплате");

    public static CustomerScreenTexts For(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public string SavedLine(string amount) => Saved.Replace("{amount}", amount, StringComparison.Ordinal);
}
