/*
 * Holds the kitchen pause wording as one record whose property initializers are the English text.
 * ForLocale hands out one of two shared static instances, and the Russian one is built by
 * overriding the English defaults in an object initializer. Templates carry named placeholders
 * that Fill replaces one key per call with an ordinal match, so each placeholder needs its own
 * call.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.KitchenPause;

/// <summary>Wording of the kitchen pause: the command, its states and the manager's dialog.</summary>
public sealed record KitchenPauseTexts
{
    public string Cmd { get; init; } = "Kitchen pause";
    public string Title { get; init; } = "Kitchen pause";
    public string DialogTitle { get; init; } = "Kitchen pause";
    public string Hint { get; init; } = "Stop or slow down new orders from guests while the kitchen catches up.";
    /// <summary>
    /// StateOpen, StatePaused and StateBusy line up with the three values of
    /// KitchenPauseLogic.Look: Open, Paused and ExtraPrep.
    /// </summary>
    public string StateOpen { get; init; } = "The kitchen takes orders";
    public string StatePaused { get; init; } = "Kitchen paused";

    /// <summary>{m} is the extra preparation minutes.</summary>
    public string StateBusy { get; init; } = "Kitchen busy: +{m} min";

    /// <summary>{t} is the time the pause ends.</summary>
    public string Until { get; init; } = "until {t}";

    /// <summary>{state} is the state as last read.</summary>
    public string LastKnown { get; init; } = "Last known: {state}";
    public string Offline { get; init; } = "Needs a connection to the cloud";
    public string ReadFailed { get; init; } = "Could not read the kitchen state";
    public string Reason { get; init; } = "Reason";
    /// <summary>
    /// The reason is optional because KitchenPauseLogic.Body drops a blank reason and cuts a long
    /// one to 200 characters.
    /// </summary>
    public string ReasonPh { get; init; } = "Reason (optional)";
    public string BusyExtra { get; init; } = "Extra preparation time";

    /// <summary>{n} is the extra minutes chosen.</summary>
    public string BusyPlus { get; init; } = "Busy: +{n} min";
    /// <summary>
    /// Matches Preset.P30, which sends paused with until set 30 minutes after the location's
    /// current time.
    /// </summary>
    public string P30 { get; init; } = "Pause 30 min";
    public string P60 { get; init; } = "Pause 1 hour";
    /// <summary>
    /// Preset.EndOfDay ends at the location's next midnight, which is why the wording says until
    /// tomorrow.
    /// </summary>
    public string EndOfDay { get; init; } = "Pause until tomorrow";
    /// <summary>
    /// Preset.Resume sends paused false, zero extra minutes, no until and no reason, whatever
    /// reason was typed.
    /// </summary>
    public string Resume { get; init; } = "Resume";
    public string Applying { get; init; } = "Saving…";
    public string Applied { get; init; } = "Kitchen pause set";
    public string Resumed { get; init; } = "The kitchen takes orders again";
    public string Forbidden { get; init; } = "Only a manager can pause the kitchen";
    public string SaveFailed { get; init; } = "Could not save";
    public string Close { get; init; } = "Close";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static KitchenPauseTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// English needs no overrides because every property's initializer already holds the English
    /// text.
    /// </summary>
    private static readonly KitchenPauseTexts En = new();

    /// <summary>
    /// Any property left out of this initializer keeps its English default, so a property added to
    /// the record shows English under Russian until it is set here too.
    /// </summary>
    private static readonly KitchenPauseTexts Ru = new()
    {
        Cmd = "Пауза кухни", Title = "Пауза кухни", DialogTitle = "Пауза кухни",
        Hint = "Остановите или замедлите новые заказы гостей, пока кухня догоняет.",
        StateOpen = "Кухня принимает заказы", StatePaused = "Кухня на паузе", StateBusy = "Кухня занята: +{m} мин",
        Until = "до {t}", LastKnown = "Последнее известное: {state}", Offline = "Нужна связь с облаком",
        ReadFailed = "Не удалось узнать состояние кухни", Reason = "Причина", ReasonPh = "Причина (необязательно)",
        BusyExtra = "Дополнительное время готовки", BusyPlus = "Занята: +{n} мин", P30 = "Пауза 30 мин", P60 = "Пауза 1 час",
        EndOfDay = "Пауза до завтра", Resume = "Снять паузу", Applying = "Сохраняю…", Applied = "Пауза кухни включена",
        Resumed = "Кухня снова принимает заказы", Forbidden = "Ставить кухню на паузу может только менеджер",
        SaveFailed = "Не удалось сохранить", Close = "Закрыть",
    };
}
