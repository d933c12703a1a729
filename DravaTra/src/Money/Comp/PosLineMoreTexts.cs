/*
 * Holds the display texts of a ticket line's extra-actions tray, its line discount sheet, and a
 * line's kitchen states and steps, all in one immutable record. En keeps the declared defaults, Ru
 * replaces each of them, and ForLocale returns one of these two shared instances.
 */
namespace DravaTra.Money.Comp;

/// <summary>Texts of a ticket line's "more" tray and its line discount sheet. English by default; Russian built in.</summary>
public sealed record PosLineMoreTexts
{
    public string More { get; init; } = "More";
    public string ItemInfo { get; init; } = "About the item";
    public string PrepAhead { get; init; } = "Cook ahead";
    public string PrepAheadHint { get; init; } = "Send this line to the kitchen now, before the rest.";
    public string PrepAheadSent { get; init; } = "Sent to the kitchen.";
    /// <summary>
    /// LineDiscountButton is kept apart from LineDiscountTitle even though the English words match,
    /// so the tray button and the sheet heading can differ in another locale.
    /// </summary>
    public string LineDiscountButton { get; init; } = "Line discount";
    public string LineDiscountTitle { get; init; } = "Line discount";
    public string RemoveLineDiscount { get; init; } = "Take the discount off";
    public string Note { get; init; } = "Note";
    public string Percent { get; init; } = "Percent";
    public string Amount { get; init; } = "Amount";
    public string SaveError { get; init; } = "Could not save.";
    /// <summary>{max} is the operator's discount limit.</summary>
    public string OverLimit { get; init; } = "Above your limit of {max}: a manager confirms it.";
    /// <summary>
    /// State texts name where a line stands and Action texts name the step that moves it, so
    /// StateReady and ActionReady stay separate keys even with equal words.
    /// </summary>
    public string StateSent { get; init; } = "Sent";
    public string StatePreparing { get; init; } = "Cooking";
    public string StateReady { get; init; } = "Ready";
    public string StateServed { get; init; } = "Served";
    public string StateCancelled { get; init; } = "Cancelled";
    public string ActionStart { get; init; } = "Start cooking";
    public string ActionReady { get; init; } = "Ready";
    public string ActionServe { get; init; } = "Served";
    public string ActionHandOver { get; init; } = "Handed over";
    public string ActionBack { get; init; } = "Step back";
    public string ActionCancel { get; init; } = "Cancel the line";

    public static PosLineMoreTexts En { get; } = new();

    /// <summary>
    /// Ru sets every property, so no Russian text falls back to English, and a property added later
    /// needs an entry here too. OverLimit keeps the same {max} token as the English text.
    /// </summary>
    public static PosLineMoreTexts Ru { get; } = new()
    {
        More = "Ещё", ItemInfo = "О позиции", PrepAhead = "Готовить заранее", PrepAheadHint = "Отправить позицию на кухню сейчас, раньше остальных.",
        PrepAheadSent = "Отправлено на кухню.", LineDiscountButton = "Скидка на позицию", LineDiscountTitle = "Скидка на позицию",
        RemoveLineDiscount = "Снять скидку", Note = "Комментарий", Percent = "Процент", Amount = "Сумма", SaveError = "Не сохранилось.",
        OverLimit = "Больше вашего лимита {max}: нужно подтверждение менеджера.", StateSent = "Отправлено", StatePreparing = "Готовится",
        StateReady = "Готово", StateServed = "Подано", StateCancelled = "Отменено", ActionStart = "Начать готовить", ActionReady = "Готово",
        ActionServe = "Подано", ActionHandOver = "Выдано", ActionBack = "Шаг назад", ActionCancel = "Отменить позицию",
    };

    /// <summary>
    /// ForLocale hands back a shared instance, not a copy. Its init-only properties cannot change,
    /// so a caller that wants a variant builds one with a with expression.
    /// </summary>
    public static PosLineMoreTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
