using DravaTra.Money;

namespace DravaTra.Service.StockTools;

/// <summary>Texts of the stock tools command. English by default; Russian built in.</summary>
public sealed record PosStockToolsTexts
{
    public string Stock { get; init; } = "Stock";
    public string NewTab { get; init; } = "Opens the stock pages of the admin site in the browser.";

    public static PosStockToolsTexts En { get; } = new();

    public static PosStockToolsTexts Ru { get; } = new() { Stock = "Склад", NewTab = "Открывает складские страницы админки в браузере." };

    public static PosStockToolsTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
