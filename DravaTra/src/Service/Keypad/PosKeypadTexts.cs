/*
 * Holds the wording of the keypad binding setup sheet, the names of the bindable actions and the
 * tile arranging prompts, as an init-only record with English defaults. ForLocale returns one of
 * two shared static tables, English or Russian, by the UI language key. Action names live in a
 * private dictionary keyed by the ids of PosKeypad.Actions. Action gives "" for a null or unknown
 * id. Placeholders {count}, {trigger}, {action} and {name} are left in the text for the caller to
 * fill.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.Keypad;

/// <summary>Wording of keypad bindings (the setup sheet, the action names) and of arranging the tiles.</summary>
public sealed record PosKeypadTexts
{
    /// <summary>
    /// The setup sheet's title and help.
    /// </summary>
    public string Title { get; init; } = "Keys and keypads";
    public string Help { get; init; } = "Bind a key of the keyboard, a programmable keypad or a scanner macro to an action of the order screen.";
    /// <summary>
    /// Shown instead of the editing controls when the user lacks the right to change bindings.
    /// </summary>
    public string NeedRight { get; init; } = "Only a manager can change the bindings.";
    public string NoBindings { get; init; } = "No bindings yet";
    public string AddBinding { get; init; } = "Add binding";
    public string Edit { get; init; } = "Edit";
    public string Remove { get; init; } = "Remove";
    /// <summary>
    /// Import and export move the binding file that PosKeypad.ToFile writes and PosKeypad.Parse
    /// reads.
    /// </summary>
    public string Import { get; init; } = "Import";
    public string Export { get; init; } = "Export";

    /// <summary>{count} is the number of bindings read.</summary>
    public string Imported { get; init; } = "Bindings imported: {count}";
    /// <summary>
    /// One message covers both a file that cannot be parsed and a save that fails.
    /// </summary>
    public string ImportError { get; init; } = "Could not read or save the bindings";
    public string Listen { get; init; } = "Press the key";
    /// <summary>
    /// Shown while PosKeypadCapture waits, since a binding can be set off by either a key or a text
    /// burst.
    /// </summary>
    public string Listening { get; init; } = "Press the key or run the keypad macro…";
    public string Recapture { get; init; } = "Press again";
    /// <summary>
    /// Shown when listening ends with no key pressed.
    /// </summary>
    public string CaptureTimeout { get; init; } = "No key was pressed. Try again.";

    /// <summary>{trigger} is the key as it reads.</summary>
    public string Detected { get; init; } = "Key: {trigger}";
    public string PickAction { get; init; } = "Action";

    /// <summary>{action} is the action the key runs now.</summary>
    public string DuplicateWarn { get; init; } = "This key already runs “{action}”. Saving moves it here.";
    /// <summary>
    /// Confirms the move DuplicateWarn announces: PosKeypad.Put drops the other binding that held
    /// the trigger.
    /// </summary>
    public string Overwrite { get; init; } = "Replace";
    public string Save { get; init; } = "Save";
    public string Cancel { get; init; } = "Cancel";
    public string Done { get; init; } = "Done";
    /// <summary>
    /// For bindings that PosKeypad.Runs rejects, such as actions marked as not runnable on this
    /// register or actions missing the argument they need.
    /// </summary>
    public string Unavailable { get; init; } = "This action is not available on this register";
    /// <summary>
    /// Labels of the argument field, matching KeypadArg.Item, Category and Share; the percent goes
    /// with discount.apply.
    /// </summary>
    public string ArgDish { get; init; } = "Dish";
    public string ArgCategory { get; init; } = "Category";
    public string ArgPercent { get; init; } = "Discount, %";
    /// <summary>
    /// The prompt of the dish search used when picking a dish argument.
    /// </summary>
    public string SearchPlaceholder { get; init; } = "Find a dish";
    /// <summary>
    /// The tile arranging texts share this table with the keypad texts.
    /// </summary>
    public string ArrangeTiles { get; init; } = "Arrange tiles";
    public string ArrangeTilesOnly { get; init; } = "Tiles can be arranged in the tile view only";
    public string ArrangeHint { get; init; } = "Tap a tile, then tap where it should go. Or drag it.";

    /// <summary>{name} is the picked tile.</summary>
    public string ArrangePicked { get; init; } = "“{name}” picked: tap where it should go";
    /// <summary>
    /// Shown when the new tile order could not be sent because the register is offline.
    /// </summary>
    public string ArrangeOffline { get; init; } = "No connection: the order is kept and sent when the register is back online";
    public string ArrangeLocalOnly { get; init; } = "The order is kept on this register only";
    public string TileOrderSaveError { get; init; } = "Could not save the tile order";

    /// <summary>
    /// Keys must match the ids in PosKeypad.Actions; an id missing here reads as empty. The Russian
    /// table replaces the whole dictionary rather than merging with it, so each id needs its own
    /// Russian entry too.
    /// </summary>
    private IReadOnlyDictionary<string, string> Actions { get; init; } = new Dictionary<string, string>
    {
        ["dish.add"] = "Add a dish", ["category.select"] = "Open a category", ["search.focus"] = "Search",
        ["search.clear"] = "Clear the search", ["payment.open"] = "Payment", ["order.save"] = "Park the order",
        ["order.cancel"] = "Clear the ticket", ["discount.apply"] = "Discount", ["drawer.open"] = "Open the cash drawer",
        ["operator.switch"] = "Switch cashier", ["settings.hardware"] = "Hardware settings",
        ["camera.scan"] = "Scan with the camera", ["scale.tare"] = "Tare the scale",
    };

    /// <summary>The action's name; "" for an unknown one.</summary>
    public string Action(string? id) => id is not null && Actions.TryGetValue(id, out var s) ? s : "";

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosKeypadTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Uses every English default above, including the English action names.
    /// </summary>
    private static readonly PosKeypadTexts En = new();

    /// <summary>
    /// Sets each text and its own action dictionary; a property left out would show English.
    /// </summary>
    private static readonly PosKeypadTexts Ru = new()
    {
        Title = "Клавиши и клавиатуры", NeedRight = "Менять привязки может только менеджер.",
        Help = "Привяжите клавишу клавиатуры, программируемой клавиатуры или макрос сканера к действию экрана заказа.",
        NoBindings = "Привязок пока нет", AddBinding = "Добавить привязку", Edit = "Изменить", Remove = "Удалить",
        Import = "Загрузить", Export = "Выгрузить", Imported = "Загружено привязок: {count}",
        ImportError = "Не удалось прочитать или сохранить привязки", Listen = "Нажмите клавишу",
        Listening = "Нажмите клавишу или запустите макрос клавиатуры…", Recapture = "Нажать заново",
        CaptureTimeout = "Клавиша не нажата. Попробуйте ещё раз.", Detected = "Клавиша: {trigger}", PickAction = "Действие",
        DuplicateWarn = "Эта клавиша уже выполняет «{action}». При сохранении она перейдёт сюда.", Overwrite = "Заменить",
        Save = "Сохранить", Cancel = "Отмена", Done = "Готово", Unavailable = "Это действие недоступно на этой кассе",
        ArgDish = "Блюдо", ArgCategory = "Категория", ArgPercent = "Скидка, %", SearchPlaceholder = "Найти блюдо",
        ArrangeTiles = "Расставить плитки", ArrangeTilesOnly = "Плитки расставляются только в виде плиток",
        ArrangeHint = "Нажмите плитку, затем место, куда её поставить. Или перетащите её.",
        ArrangePicked = "«{name}» выбрана: нажмите, куда её поставить",
        ArrangeOffline = "Нет связи: порядок сохранён и уйдёт, когда касса снова будет в сети",
        ArrangeLocalOnly = "Порядок сохранён только на этой кассе", TileOrderSaveError = "Не удалось сохранить порядок плиток",
        Actions = new Dictionary<string, string>
        {
            ["dish.add"] = "Добавить блюдо", ["category.select"] = "Открыть категорию", ["search.focus"] = "Поиск",
            ["search.clear"] = "Очистить поиск", ["payment.open"] = "Оплата", ["order.save"] = "Отложить заказ",
            ["order.cancel"] = "Очистить чек", ["discount.apply"] = "Скидка", ["drawer.open"] = "Открыть денежный ящик",
            ["operator.switch"] = "Сменить кассира", ["settings.hardware"] = "Настройки оборудования",
            ["camera.scan"] = "Сканировать камерой", ["scale.tare"] = "Тара весов",
        },
    };
}
