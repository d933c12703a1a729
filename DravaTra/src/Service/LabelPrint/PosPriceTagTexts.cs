using Garvora.UI.Localization;

namespace DravaTra.Service.LabelPrint;

/// <summary>Wording of price tags: sizes, the promo tag, the style, and picking which products get a tag.</summary>
public sealed record PosPriceTagTexts
{
    public string TplPromo { get; init; } = "Promo tag";
    public string PromoText { get; init; } = "Promo text";
    public string PromoTextPlaceholder { get; init; } = "SALE";
    public string PromoHint { get; init; } = "Shown in red above the name.";
    public string StyleSection { get; init; } = "Tag style";
    public string UnitPrice { get; init; } = "Price per kg / l";
    public string UnitPriceHint { get; init; } = "For packed goods with a known weight or volume.";
    public string StoreName { get; init; } = "Store name";
    public string CutLines { get; init; } = "Cut lines";
    public string SizeSheet { get; init; } = "Sheets";
    public string SizeRoll { get; init; } = "Rolls";

    /// <summary>{n} is labels per sheet.</summary>
    public string PerSheet { get; init; } = "{n} per sheet";

    /// <summary>{fit} labels fit of the {n} asked.</summary>
    public string SheetOverflow { get; init; } = "Only {fit} of {n} labels fit on the page";
    public string PdfHint { get; init; } = "To save a PDF, choose “Save as PDF” as the printer.";
    public string WhichPrice { get; init; } = "The price is the shelf price, else the menu price.";
    public string NoPrice { get; init; } = "no price";
    public string FilterAll { get; init; } = "All ({n})";
    public string FilterChanged { get; init; } = "Price changed ({n})";
    public string FilterChangedHint { get; init; } = "Products whose price changed since their tag was printed.";
    public string EmptyChanged { get; init; } = "No price changed since the last print";
    public string AllCategories { get; init; } = "All";
    public string Category { get; init; } = "Category";
    public string SelectedCount { get; init; } = "{n} selected";
    public string SelectAll { get; init; } = "Select all";
    public string SelectNone { get; init; } = "Select none";
    public string NothingSelected { get; init; } = "Nothing selected to print";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosPriceTagTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosPriceTagTexts En = new();

    private static readonly PosPriceTagTexts Ru = new()
    {
        TplPromo = "Акционный", PromoText = "Текст акции", PromoTextPlaceholder = "АКЦИЯ", PromoHint = "Красным над названием.",
        StyleSection = "Вид ценника", UnitPrice = "Цена за кг / л", UnitPriceHint = "Для фасованного товара с известным весом или объёмом.",
        StoreName = "Название магазина", CutLines = "Линии реза", SizeSheet = "Листы", SizeRoll = "Рулоны", PerSheet = "{n} на листе",
        SheetOverflow = "На страницу помещается только {fit} из {n}", PdfHint = "Чтобы сохранить PDF, выберите принтер «Сохранить как PDF».",
        WhichPrice = "Цена — полочная, иначе цена меню.", NoPrice = "нет цены", FilterAll = "Все ({n})",
        FilterChanged = "Цена изменилась ({n})", FilterChangedHint = "Товары, у которых цена изменилась после печати ценника.",
        EmptyChanged = "После прошлой печати цены не менялись", AllCategories = "Все", Category = "Категория",
        SelectedCount = "выбрано {n}", SelectAll = "Выбрать все", SelectNone = "Снять все", NothingSelected = "Ничего не выбрано для печати",
    };
}
