using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the delivery ticket: its commands, the fee, how the guest pays and the hand-off to the courier.</summary>
public sealed record PosDeliveryTexts
{
    public string Edit { get; init; } = "Delivery details";
    public string Calc { get; init; } = "Delivery fee";
    public string Fee { get; init; } = "Delivery";
    public string DetailsRequired { get; init; } = "Fill in the name, phone and address for delivery.";
    public string PayLabel { get; init; } = "The guest pays";
    public string PayCash { get; init; } = "Cash to the courier";
    public string PayCardOnDelivery { get; init; } = "Card to the courier";
    public string PayOnline { get; init; } = "Paid online";
    public string SendToCourier { get; init; } = "To courier";
    public string SentToCourier { get; init; } = "Order handed to delivery";

    public static PosDeliveryTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosDeliveryTexts En = new();

    private static readonly PosDeliveryTexts Ru = new()
    {
        Edit = "Данные доставки", Calc = "Стоимость доставки", Fee = "Доставка", DetailsRequired = "Укажите имя, телефон и адрес доставки.",
        PayLabel = "Гость платит", PayCash = "Наличными курьеру", PayCardOnDelivery = "Картой курьеру", PayOnline = "Оплачено онлайн",
        SendToCourier = "Курьеру", SentToCourier = "Заказ передан в доставку",
    };
}
