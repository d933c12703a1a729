/*
 * Holds the label printing wording as one record whose property initializers are the English text,
 * with a Russian instance that overrides them. ForLocale picks one of these two shared instances.
 * UnitWord, CategoryName and StorageName turn a product's unit, category and storage keys into
 * words. PosLabelData.Build uses them together with the ExpiryLine and PackedLine templates. An
 * unknown category or storage key gives null, which leaves that label field empty. An unknown unit
 * falls back to the pieces word.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.LabelPrint;

/// <summary>Wording of label printing: the dialog, the settings, units, product categories and storage, the dated lines.</summary>
public sealed record PosLabelPrintTexts
{
    public string PrintLabels { get; init; } = "Labels";
    public string PrintAction { get; init; } = "Print";
    public string Loading { get; init; } = "Loading the label settings…";
    public string Preview { get; init; } = "Preview";
    public string Products { get; init; } = "Products";
    public string Copies { get; init; } = "Copies";
    public string LabelsCount { get; init; } = "labels";
    public string Mm { get; init; } = "mm";
    public string LabelTemplate { get; init; } = "Template";
    /// <summary>
    /// The template choice changes what Build prints: Warehouse never prints a price and always
    /// prints the code, and only the price tag template can show a promo price, an old price and
    /// offer text.
    /// </summary>
    public string TplWarehouse { get; init; } = "Warehouse";
    public string TplPrice { get; init; } = "Price tag";
    public string TplShelf { get; init; } = "Shelf label";
    public string LabelOutput { get; init; } = "Print on";
    public string LabelOutputHint { get; init; } = "A sheet prints on an office printer from the browser; a roll prints on the label printer.";
    public string OutputSheet { get; init; } = "Sheet";
    public string OutputThermal { get; init; } = "Label printer";
    public string ThermalAsciiNote { get; init; } = "Some label printers print Latin letters only.";
    public string LabelSize { get; init; } = "Size";
    public string Width { get; init; } = "Width";
    public string Height { get; init; } = "Height";
    public string SheetLayout { get; init; } = "Sheet";
    public string PageSize { get; init; } = "Page";
    public string Columns { get; init; } = "Columns";
    public string Rows { get; init; } = "Rows";
    public string Margins { get; init; } = "Margins";
    public string Gutter { get; init; } = "Gap";
    public string FieldsSection { get; init; } = "On the label";
    public string FieldName { get; init; } = "Name";
    public string FieldPrice { get; init; } = "Price";
    public string FieldBarcode { get; init; } = "Barcode";
    /// <summary>
    /// Build also prints the code text on every Warehouse label, even when this switch is off.
    /// </summary>
    public string FieldBarcodeText { get; init; } = "Code as text";
    /// <summary>
    /// Build fills the QR with the barcode, else the menu or SKU code, else the product id, so a QR
    /// label is never left without content.
    /// </summary>
    public string FieldQr { get; init; } = "QR code";
    public string FieldUnit { get; init; } = "Unit";
    public string FieldCategory { get; init; } = "Category";
    public string FieldStorage { get; init; } = "Storage";
    /// <summary>
    /// Build leaves the use-by line out for products tracked per batch. For other products the date
    /// is the print day plus ShelfLifeDays, so a shelf life of 3 days printed on any day shows the
    /// day three days later.
    /// </summary>
    public string FieldExpiry { get; init; } = "Use-by date";
    /// <summary>
    /// The packing line shows only the day, except for a product that was just weighed, which also
    /// gets the time as HH:mm.
    /// </summary>
    public string FieldPacked { get; init; } = "Packing date";
    public string FieldSupplier { get; init; } = "Supplier";
    public string Symbology { get; init; } = "Barcode type";
    public string Auto { get; init; } = "Auto";
    /// <summary>
    /// A product with no barcode of its own gets an EAN-13 that starts with 2 and is hashed from
    /// its id, so reprinting the same product gives the same code.
    /// </summary>
    public string AutoInternalBarcode { get; init; } = "In-store barcode for products without one";
    public string FontScale { get; init; } = "Text size";
    public string PrintedLabels { get; init; } = "Printed";
    public string Failed { get; init; } = "Failed";
    public string PopupBlocked { get; init; } = "The browser did not open the labels";

    /// <summary>{date} is the use-by date.</summary>
    public string ExpiryLine { get; init; } = "Use by {date}";

    /// <summary>{date} is the packing date.</summary>
    public string PackedLine { get; init; } = "Packed {date}";
    /// <summary>
    /// UnitPcs is also what UnitWord returns for a null or unrecognised unit.
    /// </summary>
    public string UnitPcs { get; init; } = "pcs";
    /// <summary>
    /// UnitKg and UnitL also end the price per unit line. A 250 g pack at 100 becomes 100 / 250 ×
    /// 1000 = 400 per kg, and millilitres are converted to litres the same way.
    /// </summary>
    public string UnitKg { get; init; } = "kg";
    public string UnitG { get; init; } = "g";
    public string UnitL { get; init; } = "l";
    public string UnitMl { get; init; } = "ml";
    /// <summary>
    /// The Cat texts answer the lowercase category keys in CategoryName, such as meat, beverage or
    /// nonfood. The keys are matched exactly, so any other spelling gives no category.
    /// </summary>
    public string CatMeat { get; init; } = "Meat";
    public string CatFish { get; init; } = "Fish";
    public string CatDairy { get; init; } = "Dairy";
    public string CatVegetables { get; init; } = "Vegetables";
    public string CatGrocery { get; init; } = "Grocery";
    public string CatFrozen { get; init; } = "Frozen";
    public string CatBakery { get; init; } = "Bakery";
    public string CatBeverage { get; init; } = "Beverages";
    public string CatAlcohol { get; init; } = "Alcohol";
    public string CatSpice { get; init; } = "Spices";
    public string CatNonfood { get; init; } = "Non-food";
    public string CatOther { get; init; } = "Other";
    /// <summary>
    /// The Storage texts answer the keys frozen, chilled, cool and ambient in StorageName.
    /// </summary>
    public string StorageFrozen { get; init; } = "Keep frozen";
    public string StorageChilled { get; init; } = "Keep chilled";
    public string StorageCool { get; init; } = "Keep cool";
    public string StorageAmbient { get; init; } = "Room temperature";

    /// <summary>The unit's word; pieces for an unknown unit.</summary>
    public string UnitWord(string? unit) => unit switch { "g" => UnitG, "kg" => UnitKg, "ml" => UnitMl, "l" => UnitL, _ => UnitPcs };

    /// <summary>The category's name by its key; null for an unknown key.</summary>
    public string? CategoryName(string? key) => key switch
    {
        "meat" => CatMeat, "fish" => CatFish, "dairy" => CatDairy, "vegetables" => CatVegetables, "grocery" => CatGrocery,
        "frozen" => CatFrozen, "bakery" => CatBakery, "beverage" => CatBeverage, "alcohol" => CatAlcohol, "spice" => CatSpice,
        "nonfood" => CatNonfood, "other" => CatOther, _ => null,
    };

    /// <summary>The storage line by its key; null for an unknown key.</summary>
    public string? StorageName(string? key) => key switch
    {
        "frozen" => StorageFrozen, "chilled" => StorageChilled, "cool" => StorageCool, "ambient" => StorageAmbient, _ => null,
    };

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosLabelPrintTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// English needs no overrides because every property's initializer already holds the English
    /// text.
    /// </summary>
    private static readonly PosLabelPrintTexts En = new();

    /// <summary>
    /// Any property left out of this initializer keeps its English default, so a property added to
    /// the record shows English under Russian until it is set here too.
    /// </summary>
    private static readonly PosLabelPrintTexts Ru = new()
    {
        PrintLabels = "Ярлыки", PrintAction = "Печать", Loading = "Загружаю настройки ярлыков…", Preview = "Просмотр",
        Products = "Товары", Copies = "Копий", LabelsCount = "ярлыков", Mm = "мм", LabelTemplate = "Шаблон",
        TplWarehouse = "Складской", TplPrice = "Ценник", TplShelf = "Полочный", LabelOutput = "Печать на",
        LabelOutputHint = "Лист печатается на офисном принтере из браузера, рулон — на принтере этикеток.",
        OutputSheet = "Лист", OutputThermal = "Принтер этикеток", ThermalAsciiNote = "Некоторые принтеры этикеток печатают только латиницу.",
        LabelSize = "Размер", Width = "Ширина", Height = "Высота", SheetLayout = "Лист", PageSize = "Страница",
        Columns = "Колонки", Rows = "Строки", Margins = "Поля", Gutter = "Зазор", FieldsSection = "На ярлыке",
        FieldName = "Название", FieldPrice = "Цена", FieldBarcode = "Штрихкод", FieldBarcodeText = "Код текстом",
        FieldQr = "QR-код", FieldUnit = "Единица", FieldCategory = "Категория", FieldStorage = "Хранение",
        FieldExpiry = "Годен до", FieldPacked = "Дата фасовки", FieldSupplier = "Поставщик", Symbology = "Тип штрихкода",
        Auto = "Авто", AutoInternalBarcode = "Внутренний штрихкод для товаров без своего", FontScale = "Размер текста",
        PrintedLabels = "Напечатано", Failed = "Ошибок", PopupBlocked = "Браузер не открыл ярлыки",
        ExpiryLine = "Годен до {date}", PackedLine = "Фасовка {date}", UnitPcs = "шт", UnitKg = "кг", UnitG = "г",
        UnitL = "л", UnitMl = "мл", CatMeat = "Мясо", CatFish = "Рыба", CatDairy = "Молочное", CatVegetables = "Овощи",
        CatGrocery = "Бакалея", CatFrozen = "Заморозка", CatBakery = "Выпечка", CatBeverage = "Напитки", CatAlcohol = "Алкоголь",
        CatSpice = "Специи", CatNonfood = "Непродовольственное", CatOther = "Прочее", StorageFrozen = "Хранить замороженным",
        StorageChilled = "Хранить в холодильнике", StorageCool = "Хранить в прохладе", StorageAmbient = "При комнатной температуре",
    };
}
