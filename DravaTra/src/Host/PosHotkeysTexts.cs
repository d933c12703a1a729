using Garvora.UI.Localization;

namespace DravaTra.Host;

/// <summary>Wording of the keyboard shortcuts: the legend sheet, key labels and the closed-command toast.</summary>
public sealed record PosHotkeysTexts
{
    public string Title { get; init; } = "Keyboard shortcuts";
    public string Action { get; init; } = "Action";
    public string Key { get; init; } = "Key";
    public string Discount { get; init; } = "Discount";
    public string Quantity { get; init; } = "type the count, then *";
    public string StepUp { get; init; } = "One more of the selected line";
    public string StepDown { get; init; } = "One less of the selected line";
    public string Remove { get; init; } = "Remove the selected line";
    public string MoveLine { get; init; } = "Select the previous / next line";
    /// <summary>{name} is the command with its key.</summary>
    public string Closed { get; init; } = "{name} is not available now.";
    public string ClosedEmpty { get; init; } = "{name}: the ticket is empty.";
    public string ClosedUnknown { get; init; } = "{name} is not on this screen.";

    /// <summary>The toast for a key whose command is closed: not on the screen, closed because the ticket is empty, or closed now.</summary>
    public string ClosedFor(string name, bool known, bool emptyTicket) =>
        (!known ? ClosedUnknown : emptyTicket ? ClosedEmpty : Closed).Replace("{name}", name, StringComparison.Ordinal);

    public static PosHotkeysTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosHotkeysTexts En = new();

    private static readonly PosHotkeysTexts Ru = new()
    {
        Title = "Горячие клавиши", Action = "Действие", Key = "Клавиша", Discount = "Скидка", Quantity = "введите количество, затем *",
        StepUp = "Ещё одна единица выбранной позиции", StepDown = "На одну единицу меньше", Remove = "Удалить выбранную позицию",
        MoveLine = "Выбрать предыдущую / следующую позицию", Closed = "{name} сейчас недоступно.", ClosedEmpty = "{name}: чек пуст.",
        ClosedUnknown = "{name} нет на этом экране.",
    };
}
