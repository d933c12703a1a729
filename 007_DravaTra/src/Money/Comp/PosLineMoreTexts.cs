namespace DravaTra.Money.Comp;

/// <summary>Texts of a ticket line's "more" tray and its line discount sheet. English by default; Russian built in.</summary>
public sealed record PosLineMoreTexts
{
    public string More { get; init; } = "More";
    public string ItemInfo { get; init; } = "About the item";
    public string PrepAhead { get; init; } = "Cook ahead";
    public string PrepAheadHint { get; init; } = "Send this line to the kitchen now, before the rest.";
    public string PrepAheadSent { get; init; } = "Sent to the kitchen.";
    public string LineDiscountButton { get; init; } = "Line discount";
    public string LineDiscountTitle { get; init; } = "Line discount";
    public string RemoveLineDiscount { get; init; } = "Take the discount off";
    public string Note { get; init; } = "Note";
    public string Percent { get; init; } = "Percent";
    public string Amount { get; init; } = "Amount";
    public string SaveError { get; init; } = "Could not save.";

    public static PosLineMoreTexts En { get; } = new();

    public static PosLineMoreTexts Ru { get; } = new()
    {
        More = "Ещё", ItemInfo = "О позиции", PrepAhead = "Готовить заранее", PrepAheadHint = "Отправить позицию на кухню сейчас, раньше остальных.",
        PrepAheadSent = "Отправлено на кухню.", LineDiscountButton = "Скидка на позицию", LineDiscountTitle = "Скидка на позицию",
        RemoveLineDiscount = "Снять скидку", Note = "Комментарий", Percent = "Процент", Amount = "Сумма", SaveError = "Не сохранилось.",
    };

    public static PosLineMoreTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
