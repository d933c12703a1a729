using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>Wording of the refund without a receipt: free lines typed by the cashier.</summary>
public sealed record RefundNoReceiptTexts
{
    public string Entry { get; init; } = "Refund without a receipt";
    public string LineName { get; init; } = "Item";
    public string Qty { get; init; } = "Qty";
    public string Price { get; init; } = "Price";
    public string Remove { get; init; } = "Remove";

    public static RefundNoReceiptTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly RefundNoReceiptTexts En = new();

    private static readonly RefundNoReceiptTexts Ru = new()
    {
        Entry = "Возврат без чека",
        LineName = "Позиция",
        Qty = "Кол-во",
        Price = "Цена",
        Remove = "Убрать",
    };
}
