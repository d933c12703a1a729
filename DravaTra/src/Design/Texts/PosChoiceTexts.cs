using DravaTra.Money;

namespace DravaTra.Design.Texts;

/// <summary>The words of the sale screen's choices (order type, service mode, quantity, variant). English by default; Russian built in.</summary>
public sealed record PosChoiceTexts
{
    public string OrderType { get; init; } = "Order type";
    public string ServiceMode { get; init; } = "Service";
    public string Table { get; init; } = "Table";
    public string Quantity { get; init; } = "Quantity";
    public string Variant { get; init; } = "Variant";
    public string More { get; init; } = "More";
    public string Other { get; init; } = "Other…";
    public string ArrowTip { get; init; } = "Other choices";
    /// <summary>{group}: the choice's name.</summary>
    public string MoreName { get; init; } = "More choices: {group}";
    /// <summary>{group}, {value}.</summary>
    public string CurrentNameTemplate { get; init; } = "{group}: {value}";
    /// <summary>{group}.</summary>
    public string ChangeNameTemplate { get; init; } = "Change {group}";
    public string AutoMark { get; init; } = "Chosen for you";
    /// <summary>{value}: the value chosen.</summary>
    public string AutoMarkName { get; init; } = "Chosen for you: {value}";
    public string AutoUndo { get; init; } = "Undo";

    private static readonly PosChoiceTexts En = new();

    private static readonly PosChoiceTexts Ru = new()
    {
        OrderType = "Тип заказа", ServiceMode = "Обслуживание", Table = "Стол", Quantity = "Количество", Variant = "Вариант",
        More = "Ещё", Other = "Другое…", ArrowTip = "Другие варианты", MoreName = "Ещё варианты: {group}",
        CurrentNameTemplate = "{group}: {value}", ChangeNameTemplate = "Сменить: {group}", AutoMark = "Выбрано за вас",
        AutoMarkName = "Выбрано за вас: {value}", AutoUndo = "Отменить",
    };

    public static PosChoiceTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>Puts <paramref name="value"/> into <paramref name="template"/> at <c>{key}</c>.</summary>
    public static string Fill(string template, string key, string? value) => template.Replace("{" + key + "}", value ?? "", StringComparison.Ordinal);

    /// <summary>The name of a choice group by the command's id.</summary>
    public string GroupName(string id) => id switch
    {
        "orderType" => OrderType,
        "serviceMode" => ServiceMode,
        "table" => Table,
        "qtyMultiplier" => Quantity,
        "stickyVariant" => Variant,
        _ => id,
    };

    /// <summary>What a screen reader says for a choice's current value.</summary>
    public string CurrentName(string group, string? value) => Fill(Fill(CurrentNameTemplate, "group", group), "value", value);

    public string ChangeName(string group) => Fill(ChangeNameTemplate, "group", group);
}
