namespace DravaTra.Money.GiftCardLoad;

/// <summary>Texts of a card scanned into the gift card window that is not a gift card (a locker or staff card). English by default; Russian built in.</summary>
public sealed record LockerCardTexts
{
    public string InvalidNumber { get; init; } = "This is not a gift card number.";

    public static LockerCardTexts En { get; } = new();

    public static LockerCardTexts Ru { get; } = new() { InvalidNumber = "Это не номер подарочной карты." };

    public static LockerCardTexts For(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
