/*
 * Holds the wording of the order screen's "Functions" commands, the gift card balance sheet and
 * the gift card load refusals, as an init-only record whose property initializers are the English
 * texts. ForLocale hands out one of two shared static tables: the default English one, or a
 * Russian one that sets each property. Placeholders such as {last4} and {amount} are replaced
 * through Fill, which passes straight to MoneyTexts.Fill. GcBalanceLine divides the minor units by
 * 100 before BillMoney.Format, so 12345 becomes 123.45 in the given currency and then fills
 * {amount}.
 */
using DravaTra.Money;
using Garvora.Orders.Bill;
using Garvora.UI.Localization;

namespace DravaTra.Service.FeatureCommands;

/// <summary>Wording of the "Functions" commands: gift card balance, discounts, promo code, fiscal, and the refusals of a card load.</summary>
public sealed record PosFeatureCommandsTexts
{
    /// <summary>
    /// The command captions that PosFeatureCommands.Label returns after an emoji prefix.
    /// </summary>
    public string GiftCardBalance { get; init; } = "Gift card balance";
    public string LineDiscount { get; init; } = "Line discount";
    /// <summary>
    /// Shown in place of LineDiscount when the selected line already has a discount.
    /// </summary>
    public string LineDiscountRemove { get; init; } = "Remove line discount";
    public string PromoCode { get; init; } = "Promo code";
    public string TipsDeclare { get; init; } = "Declare tips";
    public string FiscalOps { get; init; } = "Fiscal operations";
    public string FiscalDebts { get; init; } = "Unsent fiscal receipts";
    public string PrecheckLang { get; init; } = "Receipt language";
    /// <summary>
    /// The hints PosFeatureCommands.Hint returns; this one appears when neither the add nor the
    /// remove flag of the line discount is set.
    /// </summary>
    public string PickLine { get; init; } = "Select a line in the ticket first";
    /// <summary>
    /// Shown for the fiscal debts command when the screen reports zero or fewer unsent receipts.
    /// </summary>
    public string FiscalDebtsNone { get; init; } = "No fiscal receipt waits to be sent";
    /// <summary>
    /// Applies to both fiscal commands while the feature.ru flag is off.
    /// </summary>
    public string RuOnly { get; init; } = "Only at locations in Russia";
    public string NoGuestLangs { get; init; } = "No receipt languages are set up";
    /// <summary>
    /// Applies to the promo code and gift card balance commands while the screen is offline.
    /// </summary>
    public string NeedsNetwork { get; init; } = "This needs a connection";
    /// <summary>
    /// The gift card balance sheet: the number field, its button and the notice that the check only
    /// reads.
    /// </summary>
    public string GcNumber { get; init; } = "Card number";
    public string GcCheck { get; init; } = "Check";
    public string GcReadOnly { get; init; } = "Only reads the balance: the card does not change.";
    public string GcFailed { get; init; } = "Could not read the card";

    /// <summary>{last4} is the card's last four digits.</summary>
    public string GcBalanceOf { get; init; } = "Card ··{last4} balance";

    /// <summary>{amount} is the balance.</summary>
    public string GcBalance { get; init; } = "Balance: {amount}";
    /// <summary>
    /// The reasons a gift card load is refused, one per blocked case.
    /// </summary>
    public string LoadWire { get; init; } = "The card provider could not be reached";
    public string LoadPosControl { get; init; } = "Gift cards are managed outside this register";
    public string LoadFiscalAsk { get; init; } = "The fiscal receipt needs a decision first";
    public string LoadFiscalOff { get; init; } = "The fiscal register is off";
    public string LoadRefused { get; init; } = "The card refused the operation";
    public string LoadRefusedDaily { get; init; } = "The card's daily limit is reached";
    public string LoadLimit { get; init; } = "Over the card's balance limit";
    public string LoadLast4Mismatch { get; init; } = "The last four digits do not match the card";
    public string LoadUnsupported { get; init; } = "This card type is not supported";
    public string Close { get; init; } = "Close";

    /// <summary>The balance line in the currency (<paramref name="balanceMinor"/> in minor units).</summary>
    public string GcBalanceLine(long balanceMinor, string currency) =>
        Fill(GcBalance, "amount", BillMoney.Format(balanceMinor / 100.0, currency));

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosFeatureCommandsTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Uses every English default above.
    /// </summary>
    private static readonly PosFeatureCommandsTexts En = new();

    /// <summary>
    /// Sets each text, so a property added to the record later shows English here until it gets a
    /// line in this table.
    /// </summary>
    private static readonly PosFeatureCommandsTexts Ru = new()
    {
        GiftCardBalance = "Баланс подарочной карты", LineDiscount = "Скидка на строку", LineDiscountRemove = "Убрать скидку со строки",
        PromoCode = "Промокод", TipsDeclare = "Заявить чаевые", FiscalOps = "Фискальные операции", FiscalDebts = "Неотправленные чеки",
        PrecheckLang = "Язык чека", PickLine = "Сначала выберите строку в чеке", FiscalDebtsNone = "Неотправленных фискальных чеков нет",
        RuOnly = "Только на точках в России", NoGuestLangs = "Языки чека не настроены", NeedsNetwork = "Для этого нужна связь",
        GcNumber = "Номер карты", GcCheck = "Проверить", GcReadOnly = "Только чтение баланса: карта не меняется.",
        GcFailed = "Не удалось прочитать карту", GcBalanceOf = "Баланс карты ··{last4}", GcBalance = "Баланс: {amount}",
        LoadWire = "Не удалось связаться с сервисом карт", LoadPosControl = "Подарочные карты ведутся вне этой кассы",
        LoadFiscalAsk = "Сначала нужно решение по фискальному чеку", LoadFiscalOff = "Фискальный регистратор выключен",
        LoadRefused = "Карта отклонила операцию", LoadRefusedDaily = "Дневной лимит карты исчерпан",
        LoadLimit = "Больше лимита баланса карты", LoadLast4Mismatch = "Последние четыре цифры не совпадают с картой",
        LoadUnsupported = "Этот тип карты не поддерживается", Close = "Закрыть",
    };
}
