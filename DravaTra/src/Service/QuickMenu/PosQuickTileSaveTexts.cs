/*
 * Holds the user-facing strings of the quick-tile save dialog and the editor's tile picker, one
 * immutable record per language. ForLocale picks the shared Russian or English instance through
 * MoneyTexts.IsRu. Callers fill the brace placeholders with Fill, one key per call. Ru starts from
 * the English defaults and sets each property again, so a property later left out of Ru would show
 * in English.
 */
using DravaTra.Money;

namespace DravaTra.Service.QuickMenu;

/// <summary>Texts of saving a ticket line as a quick tile and of the editor's tile picker. English by default; Russian built in.</summary>
public sealed record PosQuickTileSaveTexts
{
    public string Command { get; init; } = "Save as quick tile";
    /// <summary>
    /// {name} here and in Intro, Saved and Replaced is filled through Fill; the text itself does
    /// not say which item it names.
    /// </summary>
    public string CommandFor { get; init; } = "Save {name} as a quick tile";
    public string CommandNoLine { get; init; } = "Select an item line first.";
    public string CommandNoRight { get; init; } = "Only a manager changes the quick menu.";
    public string CommandWeight { get; init; } = "A weighed line cannot be a quick tile.";
    public string Title { get; init; } = "Quick tile";
    public string Intro { get; init; } = "{name} with its options goes to the quick menu: one tap adds it.";
    public string NameLabel { get; init; } = "Tile name";
    public string NameHint { get; init; } = "Empty keeps the item's name.";
    /// <summary>
    /// {n} stands for the name length limit, which this record does not hold; whoever shows the
    /// text supplies the number.
    /// </summary>
    public string NameTooLong { get; init; } = "At most {n} characters.";
    public string TabLabel { get; init; } = "Tab";
    /// <summary>
    /// Three placeholders take three Fill calls in turn: tab 2 holding 5 of its 12 tiles reads "★2
    /// · 5/12".
    /// </summary>
    public string TabOption { get; init; } = "★{n} · {count}/{max}";
    public string QtyLabel { get; init; } = "Quantity";
    /// <summary>
    /// Only the hint states the 1 to 99 range; nothing in this record checks a quantity.
    /// </summary>
    public string QtyHint { get; init; } = "A whole number from 1 to 99.";
    public string MarksNote { get; init; } = "The note, serial, discount, course and guest of the line are not kept on the tile.";
    public string Full { get; init; } = "★{n} is full.";
    public string TabFullHere { get; init; } = "This tab is full.";
    public string Limit { get; init; } = "The quick menu holds no more tiles.";
    public string LineGone { get; init; } = "The line is no longer on the ticket.";
    public string Save { get; init; } = "Save";
    public string Cancel { get; init; } = "Cancel";
    public string Saved { get; init; } = "{name} is on ★{n}.";
    public string Replaced { get; init; } = "{name} on ★{n} is updated.";
    public string SaveFailed { get; init; } = "The tile was not saved.";
    public string PickerTitle { get; init; } = "Quick tiles";
    public string PickerHint { get; init; } = "Tiles save an item with its options; add them from a ticket line.";
    public string PickerEmpty { get; init; } = "No quick tiles yet.";
    public string PickerMissing { get; init; } = "The item is no longer on the menu.";
    public string PickerRemove { get; init; } = "Remove";
    public string NoMatch { get; init; } = "No tile matches “{query}”.";

    /// <summary>
    /// Both instances are shared. Init-only properties keep them unchanged, so a variant is made
    /// with a with expression rather than by setting a property.
    /// </summary>
    public static PosQuickTileSaveTexts En { get; } = new();

    public static PosQuickTileSaveTexts Ru { get; } = new()
    {
        Command = "В быстрое меню", CommandFor = "Сохранить {name} в быстрое меню", CommandNoLine = "Сначала выберите позицию.",
        CommandNoRight = "Быстрое меню меняет только менеджер.", CommandWeight = "Весовую позицию нельзя сделать плиткой.",
        Title = "Плитка быстрого меню", Intro = "{name} с выбранными опциями попадёт в быстрое меню: одно касание добавит его.",
        NameLabel = "Название плитки", NameHint = "Пусто — останется название товара.", NameTooLong = "Не больше {n} символов.",
        TabLabel = "Вкладка", TabOption = "★{n} · {count}/{max}", QtyLabel = "Количество", QtyHint = "Целое число от 1 до 99.",
        MarksNote = "Комментарий, серийный номер, скидка, курс и гость позиции в плитку не попадают.", Full = "★{n} заполнена.",
        TabFullHere = "Эта вкладка заполнена.", Limit = "В быстром меню больше нет места.", LineGone = "Позиции уже нет в чеке.",
        Save = "Сохранить", Cancel = "Отмена", Saved = "{name} — на ★{n}.", Replaced = "{name} на ★{n} обновлена.",
        SaveFailed = "Плитка не сохранилась.", PickerTitle = "Плитки", PickerHint = "Плитка хранит товар с опциями; добавьте её из позиции чека.",
        PickerEmpty = "Плиток пока нет.", PickerMissing = "Товара больше нет в меню.", PickerRemove = "Убрать", NoMatch = "Нет плиток по «{query}».",
    };

    /// <summary>
    /// Any locale that MoneyTexts.IsRu does not accept as Russian gets the English instance.
    /// </summary>
    public static PosQuickTileSaveTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Forwards to MoneyTexts.Fill unchanged, so quick-tile texts and money texts fill placeholders
    /// the same way.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
