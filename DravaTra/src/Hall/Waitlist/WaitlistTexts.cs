/*
 * Holds every label, hint and message of the walk-in queue panel, with the English wording as
 * property defaults. A second instance built with init setters gives every property a Russian
 * value. ForLocale picks one of the two shared instances from the locale, and Fill puts a value
 * into a placeholder template through the money texts' helper, so both languages share one
 * substitution rule.
 */
using DravaTra.Money;

namespace DravaTra.Hall.Waitlist;

/// <summary>Words of the walk-in queue. English by default; Russian built in.</summary>
public sealed record WaitlistTexts
{
    public string Command { get; init; } = "Waitlist";
    public string Title { get; init; } = "Waitlist";
    public string AddBtn { get; init; } = "Add party";
    public string QueuedCount { get; init; } = "Waiting";
    public string HistoryToggle { get; init; } = "History";
    public string Empty { get; init; } = "Nobody is waiting";
    public string EmptyHint { get; init; } = "Add a party when all tables are taken.";
    /// <summary>
    /// Queue entries are saved only through the online API, while reading can fall back to the
    /// local copy, so offline the panel can show the queue but not change it.
    /// </summary>
    public string OfflineReadOnly { get; init; } = "No connection: the queue is read-only";
    public string SaveError { get; init; } = "The change was not saved. Try again.";
    public string NameRequired { get; init; } = "Enter the guest's name";
    /// <summary>{table}: the table the party was seated at while the queue did not answer.</summary>
    public string SeatPartial { get; init; } = "Seated at {table}, but the queue did not confirm it yet";
    public string SeatedToast { get; init; } = "Party seated";
    public string FName { get; init; } = "Name";
    public string FParty { get; init; } = "Guests";
    public string FPhone { get; init; } = "Phone";
    public string FQuoted { get; init; } = "Quoted wait, min";
    public string FComment { get; init; } = "Comment";
    public string FormSave { get; init; } = "Add";
    public string FormCancel { get; init; } = "Cancel";
    public string PeopleShort { get; init; } = "guests";
    public string WaitingFor { get; init; } = "waiting";
    public string MinShort { get; init; } = "min";
    public string QuotedShort { get; init; } = "quoted";
    /// <summary>
    /// Goes with the ClosedBy value auto, which an entry carries when the queue closed it rather
    /// than a person.
    /// </summary>
    public string AutoClosed { get; init; } = "closed automatically";
    /// <summary>
    /// Belongs to the point where NoShowMinutesLeft reaches zero or less: with NoShowMin 10 and a
    /// party invited 12 minutes ago it gives 10 - 12 = -2.
    /// </summary>
    public string NoShowDue { get; init; } = "No-show time is up";
    public string ActInvite { get; init; } = "Call";
    public string ActSeat { get; init; } = "Seat";
    public string ActNoShow { get; init; } = "No-show";
    public string ActRemove { get; init; } = "Remove";
    public string ActRequeue { get; init; } = "Back to queue";
    public string StQueued { get; init; } = "Waiting";
    public string StInvited { get; init; } = "Called";
    public string StSeated { get; init; } = "Seated";
    public string StNoShow { get; init; } = "No-show";
    public string StCancelled { get; init; } = "Removed";
    public string StLeft { get; init; } = "Left";
    public string SeatTitle { get; init; } = "Free tables";
    public string NoFreeTables { get; init; } = "No free tables right now";
    /// <summary>
    /// Free tables of unknown size carry 0 seats, so a seat count is only meaningful when it is
    /// above zero.
    /// </summary>
    public string SeatsShort { get; init; } = "seats";
    /// <summary>{time}: the table's next booking.</summary>
    public string SeatSoonRsv { get; init; } = "booked at {time}";

    /// <summary>
    /// The defaults are already English, so a plain instance serves as the English set.
    /// </summary>
    private static readonly WaitlistTexts En = new();

    /// <summary>
    /// Each property is overridden here; any property left out would quietly stay in English.
    /// </summary>
    private static readonly WaitlistTexts Ru = new()
    {
        Command = "Очередь", Title = "Лист ожидания", AddBtn = "Добавить гостей", QueuedCount = "Ждут", HistoryToggle = "История",
        Empty = "Никто не ждёт", EmptyHint = "Добавьте гостей, когда все столы заняты.",
        OfflineReadOnly = "Нет связи: очередь только для просмотра", SaveError = "Изменение не сохранилось. Попробуйте ещё раз.",
        NameRequired = "Введите имя гостя", SeatPartial = "Гости за столом {table}, но очередь ещё не подтвердила",
        SeatedToast = "Гости рассажены", FName = "Имя", FParty = "Гостей", FPhone = "Телефон", FQuoted = "Обещанное ожидание, мин",
        FComment = "Комментарий", FormSave = "Добавить", FormCancel = "Отмена", PeopleShort = "гост.", WaitingFor = "ждут",
        MinShort = "мин", QuotedShort = "обещано", AutoClosed = "закрыто автоматически", NoShowDue = "Время ожидания вышло",
        ActInvite = "Позвать", ActSeat = "Посадить", ActNoShow = "Не пришли", ActRemove = "Убрать", ActRequeue = "Вернуть в очередь",
        StQueued = "Ждут", StInvited = "Позваны", StSeated = "Сели", StNoShow = "Не пришли", StCancelled = "Убраны", StLeft = "Ушли",
        SeatTitle = "Свободные столы", NoFreeTables = "Свободных столов сейчас нет", SeatsShort = "мест", SeatSoonRsv = "бронь в {time}",
    };

    /// <summary>
    /// A null locale or any locale MoneyTexts.IsRu rejects gets English; both sets are shared
    /// static instances, safe to hand out since their init-only properties cannot be changed in
    /// place.
    /// </summary>
    public static WaitlistTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Used for the {table} and {time} placeholders of SeatPartial and SeatSoonRsv.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
