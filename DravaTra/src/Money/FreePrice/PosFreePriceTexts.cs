/*
 * Holds every cashier-facing string of the open-amount and price-change flows as init-only record
 * properties, so a caller takes En or Ru and can swap single strings with a `with` expression.
 * ForLocale picks one of the two shared instances, and templates with a braced key ({price},
 * {amount}, {max}, {pct}) get their values through Fill. ReasonLabel turns the reason codes of the
 * location's settings into these labels, and RefusalText does the same for the refusal codes of
 * PosFreePrice's checks and line refusals. A reason code without a label is shown as itself; a
 * refusal code without a text gives null.
 */
namespace DravaTra.Money.FreePrice;

/// <summary>Texts of the open amount and the price change. English by default; Russian built in.</summary>
public sealed record PosFreePriceTexts
{
    /// <summary>
    /// PosFreePriceCommands.Label puts an emoji in front of this and of PriceOverride to make the
    /// command labels.
    /// </summary>
    public string OpenAmount { get; init; } = "Open amount";
    public string OpenAmountHint { get; init; } = "Sell an item at a typed amount.";
    public string PriceOverride { get; init; } = "Change price";
    public string PriceOverrideHint { get; init; } = "Change the price of the selected line.";
    /// <summary>
    /// Hint shows this when no line is selected, and also when the line's refusal code has no text
    /// of its own.
    /// </summary>
    public string PickLine { get; init; } = "Select a line first.";
    public string Amount { get; init; } = "Amount";
    public string Qty { get; init; } = "Quantity";
    public string Name { get; init; } = "Name";
    public string DefaultName { get; init; } = "Item";
    public string Reason { get; init; } = "Reason";
    public string ReasonText { get; init; } = "Comment";
    public string PinNote { get; init; } = "A manager's PIN will be asked.";
    public string Add { get; init; } = "Add";
    public string Apply { get; init; } = "Apply";
    public string Cancel { get; init; } = "Cancel";
    /// <summary>
    /// {price} is the only key and is replaced through Fill.
    /// </summary>
    public string BasePrice { get; init; } = "Menu price: {price}";
    public string NewPrice { get; init; } = "New price";
    public string ResetPrice { get; init; } = "Back to the menu price";
    public string AddedToast { get; init; } = "Added for {amount}";
    public string ChangedToast { get; init; } = "The price is changed.";
    /// <summary>
    /// The five reason labels below answer the codes no_card, weight, damaged, promo and other in
    /// ReasonLabel.
    /// </summary>
    public string ReasonNoCard { get; init; } = "Item not in the menu";
    public string ReasonWeight { get; init; } = "Sold by weight";
    public string ReasonDamaged { get; init; } = "Damaged goods";
    public string ReasonPromo { get; init; } = "Promotion";
    public string ReasonOther { get; init; } = "Other";
    public string RefusalFeatureOff { get; init; } = "This is turned off for the location.";
    public string RefusalAmount { get; init; } = "Enter an amount above zero.";
    public string RefusalQty { get; init; } = "Enter a whole quantity of 1 or more.";
    /// <summary>
    /// {max} is the location's MaxAmount. The checks allow a total up to MaxAmount + 0.004, so a
    /// limit of 100 accepts 100.004 and refuses 100.005.
    /// </summary>
    public string RefusalLimit { get; init; } = "The amount is over the limit ({max}).";
    public string RefusalReason { get; init; } = "Pick a reason.";
    public string RefusalPrice { get; init; } = "Enter a price of zero or more.";
    /// <summary>
    /// The answer to price.same: the new or reset price is within 0.005 of the line's current
    /// price, e.g. 9.999 against 10.00.
    /// </summary>
    public string RefusalSame { get; init; } = "The price is the same.";
    /// <summary>
    /// LineRefusal tests companion first, then a cancelled or rejected status, then locked. A
    /// locked companion line therefore gets the companion text, not this one.
    /// </summary>
    public string RefusalLineLocked { get; init; } = "The line is sent or paid; its price cannot change.";
    public string RefusalLineCancelled { get; init; } = "The line is cancelled.";
    public string RefusalLineCompanion { get; init; } = "The price of an added line follows its item.";
    /// <summary>
    /// Hint uses this directly when the context flag freePrice.locked is set, ahead of any line
    /// check.
    /// </summary>
    public string RefusalOrderLocked { get; init; } = "The order is locked for changes.";
    public string UnknownTitle { get; init; } = "Unknown barcode";
    public string UnknownReceipt { get; init; } = "This code is not in the menu. It can be sold at a typed price:";
    /// <summary>{pct}: how far the new price is from the menu price.</summary>
    public string Down { get; init; } = "{pct} below the menu price";
    /// <summary>
    /// Down or Up follows the verdict's Direction, with {pct} as |new − base| / base × 100 shown by
    /// PercentText. For example, base 10.00 and new 8.75 give 12.5 and "down". With a base price of
    /// 0 the percent is 0.
    /// </summary>
    public string Up { get; init; } = "{pct} above the menu price";
    public string ConfirmAgeHint { get; init; } = "Age-restricted item: check the guest's age.";
    public string ConfirmAlcoholHint { get; init; } = "Alcohol: check the guest's age.";
    public string ConfirmCigaretteHint { get; init; } = "Tobacco: check the guest's age.";

    /// <summary>
    /// En is the record with every default, a single shared instance.
    /// </summary>
    public static PosFreePriceTexts En { get; } = new();

    /// <summary>
    /// Every property is set here. A property added to the record but left out of this list keeps
    /// its English default in Ru.
    /// </summary>
    public static PosFreePriceTexts Ru { get; } = new()
    {
        OpenAmount = "Свободная цена", OpenAmountHint = "Продать товар по введённой сумме.", PriceOverride = "Изменить цену",
        PriceOverrideHint = "Изменить цену выбранной позиции.", PickLine = "Сначала выберите позицию.", Amount = "Сумма", Qty = "Количество",
        Name = "Название", DefaultName = "Товар", Reason = "Причина", ReasonText = "Комментарий", PinNote = "Потребуется PIN менеджера.",
        Add = "Добавить", Apply = "Применить", Cancel = "Отмена", BasePrice = "Цена по меню: {price}", NewPrice = "Новая цена",
        ResetPrice = "Вернуть цену по меню", AddedToast = "Добавлено на {amount}", ChangedToast = "Цена изменена.",
        ReasonNoCard = "Товара нет в меню", ReasonWeight = "Весовой товар", ReasonDamaged = "Повреждённый товар", ReasonPromo = "Акция",
        ReasonOther = "Другое", RefusalFeatureOff = "В этой точке это выключено.", RefusalAmount = "Введите сумму больше нуля.",
        RefusalQty = "Введите целое количество от 1.", RefusalLimit = "Сумма больше предела ({max}).", RefusalReason = "Выберите причину.",
        RefusalPrice = "Введите цену от нуля.", RefusalSame = "Цена не изменилась.", RefusalLineLocked = "Позиция отправлена или оплачена; цену не изменить.",
        RefusalLineCancelled = "Позиция отменена.", RefusalLineCompanion = "Цена добавленной позиции следует за основной.",
        RefusalOrderLocked = "Заказ закрыт для изменений.", UnknownTitle = "Неизвестный штрихкод",
        UnknownReceipt = "Этого кода нет в меню. Его можно продать по введённой цене:", Down = "на {pct} ниже цены по меню",
        Up = "на {pct} выше цены по меню", ConfirmAgeHint = "Товар с возрастным ограничением: проверьте возраст гостя.",
        ConfirmAlcoholHint = "Алкоголь: проверьте возраст гостя.", ConfirmCigaretteHint = "Табак: проверьте возраст гостя.",
    };

    /// <summary>
    /// Any locale MoneyTexts.IsRu does not accept falls back to En.
    /// </summary>
    public static PosFreePriceTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Fill replaces one key per call, so a template with two keys needs two nested calls.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>The label of a reason code; the code itself for one without a label.</summary>
    public string ReasonLabel(string code) => code switch
    {
        "no_card" => ReasonNoCard,
        "weight" => ReasonWeight,
        "damaged" => ReasonDamaged,
        "promo" => ReasonPromo,
        "other" => ReasonOther,
        _ => code,
    };

    /// <summary>The text of a refusal code; null for a code without its own text.</summary>
    public string? RefusalText(string? code) => code switch
    {
        "feature.off" => RefusalFeatureOff,
        "amount.invalid" => RefusalAmount,
        "qty.invalid" => RefusalQty,
        "amount.limit" => RefusalLimit,
        "reason.required" => RefusalReason,
        "price.invalid" => RefusalPrice,
        "price.same" => RefusalSame,
        "line.locked" => RefusalLineLocked,
        "line.cancelled" => RefusalLineCancelled,
        "line.companion" => RefusalLineCompanion,
        "order.locked" => RefusalOrderLocked,
        _ => null,
    };
}
