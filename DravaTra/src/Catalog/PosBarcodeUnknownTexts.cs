/*
 * Holds the unknown-barcode panel's wording as init-only properties whose initial values are the
 * English text. The English instance is a plain new object, while the Russian one overrides each
 * property in an object initializer. ForLocale picks one of the two by language key, and Fill puts
 * a value into a placeholder such as {code}, {name} or {rate}.
 */
using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>Wording of the unknown-barcode panel: bind the code to an item, sell it by price or create a new item.</summary>
public sealed record PosBarcodeUnknownTexts
{
    /// <summary>{code} is the scanned code.</summary>
    public string CodeLine { get; init; } = "Code: {code}";
    public string Choose { get; init; } = "Pick the item this code belongs to";
    public string OrBind { get; init; } = "or bind the code to an item:";
    public string SellByPrice { get; init; } = "Sell by price";
    public string SellByPriceHint { get; init; } = "Type the price; the code is kept on the line";

    /// <summary>{code} is the code sold by price.</summary>
    public string SellName { get; init; } = "Item {code}";
    public string NewItem { get; init; } = "New item";
    public string NewItemHint { get; init; } = "Create an item with this code in the menu";
    public string Name { get; init; } = "Name";
    public string Price { get; init; } = "Price";
    public string Category { get; init; } = "Category";
    public string Uncategorized { get; init; } = "No category";
    public string Tax { get; init; } = "VAT";
    public string TaxDefault { get; init; } = "As in the menu";
    public string Back { get; init; } = "Back";
    public string Create { get; init; } = "Create";

    /// <summary>{name} is the new item, {code} the code.</summary>
    public string Created { get; init; } = "{name} created for code {code}";

    /// <summary>{name} is the item that already owns the code.</summary>
    public string Taken { get; init; } = "The code already belongs to {name}";
    /// <summary>
    /// These four messages are named after the offline, denied, invalid and code refusals that
    /// PosBarcodeUnknown.NewItemRefusal and CodeRefusal return.
    /// </summary>
    public string Offline { get; init; } = "No connection: an item can only be created online.";
    public string Denied { get; init; } = "You have no right to create items.";
    public string Invalid { get; init; } = "Fill in a name and a price above zero.";
    public string BadCode { get; init; } = "This code cannot be given to an item.";
    public string CategoryMissing { get; init; } = "The category no longer exists. Pick another one.";
    public string Failed { get; init; } = "The item was not created. Try again.";

    /// <summary>Label of a VAT rate chip ("20" → "VAT 20%", "none" → "No VAT").</summary>
    public string VatRate { get; init; } = "VAT {rate}%";
    /// <summary>
    /// PosBarcodeUnknown.VatLabel shows this text for the token "none" and fills VatRate with any
    /// other token.
    /// </summary>
    public string VatNone { get; init; } = "No VAT";

    /// <summary>
    /// Replaces every occurrence of one {key} with ordinal matching, and returns a template without
    /// that placeholder unchanged. Example: Fill("VAT {rate}%", "rate", "20") gives "VAT 20%". A
    /// template with two placeholders, such as Created, needs one call per key.
    /// </summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>
    /// A null locale, or any locale whose key is not "ru", gets the English texts.
    /// </summary>
    public static PosBarcodeUnknownTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Sets nothing, so it keeps the English defaults given above.
    /// </summary>
    private static readonly PosBarcodeUnknownTexts En = new();

    /// <summary>
    /// Only the properties set here replace the English defaults, so a property left out would show
    /// English on a Russian screen.
    /// </summary>
    private static readonly PosBarcodeUnknownTexts Ru = new()
    {
        CodeLine = "Код: {code}",
        Choose = "Выберите позицию, которой принадлежит код",
        OrBind = "или привяжите код к позиции:",
        SellByPrice = "Продать по цене",
        SellByPriceHint = "Введите цену; код останется в позиции",
        SellName = "Товар {code}",
        NewItem = "Новая позиция",
        NewItemHint = "Создать позицию меню с этим кодом",
        Name = "Название",
        Price = "Цена",
        Category = "Категория",
        Uncategorized = "Без категории",
        Tax = "НДС",
        TaxDefault = "Как в меню",
        Back = "Назад",
        Create = "Создать",
        Created = "{name} создана для кода {code}",
        Taken = "Код уже принадлежит позиции {name}",
        Offline = "Нет связи: позицию можно создать только онлайн.",
        Denied = "Нет права создавать позиции.",
        Invalid = "Укажите название и цену больше нуля.",
        BadCode = "Этот код нельзя присвоить позиции.",
        CategoryMissing = "Категории больше нет. Выберите другую.",
        Failed = "Позиция не создана. Повторите.",
        VatRate = "НДС {rate}%",
        VatNone = "Без НДС",
    };
}
