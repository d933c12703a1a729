using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>Wording of the sale actions on the ticket: quantity multiplier, line and order discounts, reasons.</summary>
public sealed record PosSaleTexts
{
    public string Qty { get; init; } = "Qty";

    /// <summary>{n} is the armed multiplier.</summary>
    public string QtyArmed { get; init; } = "×{n} next item";
    public string QtyTitle { get; init; } = "Quantity for the next item";
    public string QtyBody { get; init; } = "The next item you tap is added with this quantity.";
    public string QtyCustom { get; init; } = "Own quantity";
    public string QtyApply { get; init; } = "Arm";

    /// <summary>{name} is the line.</summary>
    public string LineQtyTitle { get; init; } = "Quantity: {name}";
    public string Done { get; init; } = "Done";
    public string Cancel { get; init; } = "Cancel";
    public string ApplyLabel { get; init; } = "Apply";
    public string Discount { get; init; } = "Discount";
    public string DiscountPercent { get; init; } = "Percent";
    public string DiscountAmount { get; init; } = "Amount";
    public string DiscountReason { get; init; } = "Reason";
    public string LineDiscount { get; init; } = "Line discount";
    public string LineDiscountOf { get; init; } = "Discount on";
    public string DiscountNeedsLine { get; init; } = "Select a line on the ticket first.";

    /// <summary>{max} is the cashier's limit in percent.</summary>
    public string DiscountOverLimit { get; init; } = "Above your limit of {max}: a manager confirms it.";

    /// <summary>{value} is the rule ("10%", "5.00 €") with its reason.</summary>
    public string DiscountLine { get; init; } = "Discount {value}";

    /// <summary>The same line on a draft order (the discount is kept with the draft).</summary>
    public string DiscountOrderLine { get; init; } = "Order discount {value}";
    public string RemoveDiscount { get; init; } = "Remove the discount";
    public string ProductDefault { get; init; } = "Item";

    /// <summary>Reason code → label; the codes are those the cloud stores with a discount.</summary>
    public IReadOnlyDictionary<string, string> ReasonLabels { get; init; } = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["reasonComplimentary"] = "On the house",
        ["reasonRegular"] = "Regular guest",
        ["reasonStaff"] = "Staff",
        ["reasonDamaged"] = "Damaged item",
        ["reasonComplaint"] = "Complaint",
        ["reasonPromo"] = "Promotion",
    };

    /// <summary>Product category → label on a built-in sale line.</summary>
    public IReadOnlyDictionary<string, string> CategoryLabels { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["food"] = "Food",
        ["drink"] = "Drink",
        ["goods"] = "Goods",
        ["service"] = "Service",
    };

    /// <summary>The reason labels in display order, for the quick-pick chips.</summary>
    public IReadOnlyList<string> ReasonChips => [.. ReasonLabels.Values];

    /// <summary>The label of a reason code; an unknown code is shown as is.</summary>
    public string ReasonLabel(string code) => ReasonLabels.TryGetValue(code, out var label) ? label : code;

    /// <summary>The label of a product category; null or unknown gives the plain "item" label.</summary>
    public string ProductCategoryLabel(string? category) =>
        category is { Length: > 0 } c && CategoryLabels.TryGetValue(c.Trim(), out var label) ? label : ProductDefault;

    public static PosSaleTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosSaleTexts En = new();

    private static readonly PosSaleTexts Ru = new()
    {
        Qty = "Кол-во",
        QtyArmed = "×{n} на следующую",
        QtyTitle = "Количество для следующей позиции",
        QtyBody = "Следующая выбранная позиция добавится с этим количеством.",
        QtyCustom = "Своё количество",
        QtyApply = "Взвести",
        LineQtyTitle = "Количество: {name}",
        Done = "Готово",
        Cancel = "Отмена",
        ApplyLabel = "Применить",
        Discount = "Скидка",
        DiscountPercent = "Процент",
        DiscountAmount = "Сумма",
        DiscountReason = "Причина",
        LineDiscount = "Скидка на позицию",
        LineDiscountOf = "Скидка на",
        DiscountNeedsLine = "Сначала выберите позицию в чеке.",
        DiscountOverLimit = "Больше вашего лимита {max}: нужно подтверждение менеджера.",
        DiscountLine = "Скидка {value}",
        DiscountOrderLine = "Скидка на заказ {value}",
        RemoveDiscount = "Снять скидку",
        ProductDefault = "Товар",
        ReasonLabels = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["reasonComplimentary"] = "За счёт заведения",
            ["reasonRegular"] = "Постоянный гость",
            ["reasonStaff"] = "Сотрудник",
            ["reasonDamaged"] = "Брак",
            ["reasonComplaint"] = "Жалоба",
            ["reasonPromo"] = "Акция",
        },
        CategoryLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["food"] = "Еда",
            ["drink"] = "Напиток",
            ["goods"] = "Товар",
            ["service"] = "Услуга",
        },
    };
}
