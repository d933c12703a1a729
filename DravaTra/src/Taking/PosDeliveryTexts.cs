/*
 * Holds the delivery ticket's wording as plain strings with English defaults, plus a second shared
 * instance that sets its own value for each one. ForLocale picks between the two by the locale's
 * language key. BelowMinOrder is the only text with a placeholder, {amount}, and the record does
 * no filling itself, so the caller must replace it.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the delivery ticket: its commands, the fee, how the guest pays and the hand-off to the courier.</summary>
public sealed record PosDeliveryTexts
{
    public string Edit { get; init; } = "Delivery details";
    public string Calc { get; init; } = "Delivery fee";
    public string Fee { get; init; } = "Delivery";
    /// <summary>
    /// Names the same three details as NameLabel, PhoneLabel and AddressLabel below.
    /// </summary>
    public string DetailsRequired { get; init; } = "Fill in the name, phone and address for delivery.";
    public string PayLabel { get; init; } = "The guest pays";
    /// <summary>
    /// PayCash, PayCardOnDelivery and PayOnline are the three answers offered under PayLabel.
    /// </summary>
    public string PayCash { get; init; } = "Cash to the courier";
    public string PayCardOnDelivery { get; init; } = "Card to the courier";
    public string PayOnline { get; init; } = "Paid online";
    public string SendToCourier { get; init; } = "To courier";
    public string SentToCourier { get; init; } = "Order handed to delivery";
    public string Title { get; init; } = "Delivery";
    public string NameLabel { get; init; } = "Name";
    public string NamePlaceholder { get; init; } = "Guest name";
    public string PhoneLabel { get; init; } = "Phone";
    public string AddressLabel { get; init; } = "Address";
    public string AddressPlaceholder { get; init; } = "Street, house, flat";
    public string NotesPlaceholder { get; init; } = "Notes for the courier";
    public string FeeLabel { get; init; } = "Delivery fee";
    public string FeeRecalc { get; init; } = "Recalculate the fee";
    public string Save { get; init; } = "Save";
    public string Cancel { get; init; } = "Cancel";
    /// <summary>Unit words of the quote badge (<c>PosDeliveryQuote.Badge</c>).</summary>
    public string ZoneLabel { get; init; } = "Zone";
    /// <summary>
    /// Only the unit words are kept here; the number before each one comes from the caller.
    /// </summary>
    public string DistanceKm { get; init; } = "km";
    public string EtaMinutes { get; init; } = "min";
    public string Stale { get; init; } = "The address changed: the delivery fee is out of date.";
    public string NotFound { get; init; } = "The address was not found.";
    public string OutsideZone { get; init; } = "The address is outside the delivery zones.";
    /// <summary>{amount}: the order minimum for delivery.</summary>
    public string BelowMinOrder { get; init; } = "Below the delivery minimum of {amount}.";
    public string FreeByThreshold { get; init; } = "Free delivery";

    /// <summary>
    /// Both instances are static and shared. Because their properties are init-only, a caller can
    /// only change wording through a copy made with `with`.
    /// </summary>
    public static PosDeliveryTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosDeliveryTexts En = new();

    /// <summary>
    /// Any property left out here would keep its English default.
    /// </summary>
    private static readonly PosDeliveryTexts Ru = new()
    {
        Edit = "Данные доставки", Calc = "Стоимость доставки", Fee = "Доставка", DetailsRequired = "Укажите имя, телефон и адрес доставки.",
        PayLabel = "Гость платит", PayCash = "Наличными курьеру", PayCardOnDelivery = "Картой курьеру", PayOnline = "Оплачено онлайн",
        SendToCourier = "Курьеру", SentToCourier = "Заказ передан в доставку",
        Title = "Доставка", NameLabel = "Имя", NamePlaceholder = "Имя гостя", PhoneLabel = "Телефон", AddressLabel = "Адрес",
        AddressPlaceholder = "Улица, дом, квартира", NotesPlaceholder = "Комментарий для курьера", FeeLabel = "Стоимость доставки",
        FeeRecalc = "Пересчитать стоимость", Save = "Сохранить", Cancel = "Отмена", ZoneLabel = "Зона", DistanceKm = "км",
        EtaMinutes = "мин", Stale = "Адрес изменился: стоимость доставки устарела.", NotFound = "Адрес не найден.",
        OutsideZone = "Адрес вне зон доставки.", BelowMinOrder = "Меньше минимальной суммы доставки {amount}.",
        FreeByThreshold = "Бесплатная доставка",
    };
}
