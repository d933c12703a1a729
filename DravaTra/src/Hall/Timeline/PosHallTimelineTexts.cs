/*
 * Holds the wording of the table timeline and the bill merge sheet as one immutable record whose
 * init-only properties carry English defaults. A second shared instance sets every property to
 * Russian text, and ForLocale returns one of the two instances depending on MoneyTexts.IsRu.
 * Callers read a property and put values into its brace placeholders, such as {n}, {table}, {t},
 * {bill} and {amount}, either through Fill or, for the merge confirmations, through
 * BillMergePick.ConfirmText.
 */
using DravaTra.Money;

namespace DravaTra.Hall.Timeline;

/// <summary>Words of the table timeline and of the bill merge sheet. English by default; Russian built in.</summary>
public sealed record PosHallTimelineTexts
{
    /// <summary>
    /// The properties are init-only, so a caller can derive a variant with a with-expression
    /// without changing the shared En or Ru instance.
    /// </summary>
    public string Timeline { get; init; } = "Table timeline";
    public string PrevDay { get; init; } = "Previous day";
    public string Today { get; init; } = "Today";
    public string NextDay { get; init; } = "Next day";
    /// <summary>Bookings of the day: {n}.</summary>
    public string Count { get; init; } = "Bookings: {n}";
    public string Hint { get; init; } = "Tap an empty spot in a table's row to book it; tap a booking to open it.";
    public string NoTables { get; init; } = "This location has no tables yet.";
    public string NoTable { get; init; } = "No table";
    /// <summary>A new booking at {table} at {t}.</summary>
    public string NewAt { get; init; } = "New booking · {table} · {t}";
    public string BusyNow { get; init; } = "busy now";
    public string Seating { get; init; } = "Seated";
    /// <summary>
    /// Conflict and OverlapWarning describe the same overlap that ReservationTimeline marks as
    /// TimelineBar.Conflict and TimelineBooking.Validate reports as Overlap. ReservationTimeline
    /// sets that flag only on reservation bars in a row with a real table id.
    /// </summary>
    public string Conflict { get; init; } = "overlaps another booking";
    public string OverlapWarning { get; init; } = "This time overlaps another booking at the table.";
    public string EditTitle { get; init; } = "Booking";
    /// <summary>
    /// TimelineBooking.Editable is false for completed, cancelled, canceled and no_show bookings,
    /// so this hint covers more than the completed status.
    /// </summary>
    public string CompletedHint { get; init; } = "This booking is finished and can no longer be changed.";
    public string Edit { get; init; } = "Edit";
    public string Save { get; init; } = "Save";
    public string UpdateRejected { get; init; } = "The booking was not changed. Try again.";
    public string Updated { get; init; } = "Booking updated";
    public string MergeOpen { get; init; } = "Merge or move";
    public string MergeTitle { get; init; } = "Merge bills or move to a table";
    public string MergeSectionOpenBills { get; init; } = "Open bills";
    public string MergeNoOpenBills { get; init; } = "No other open bills.";
    public string MergeSectionMoveTable { get; init; } = "Move to a free table";
    public string MergeNoFreeTables { get; init; } = "No free tables.";
    public string MergeCancel { get; init; } = "Cancel";
    public string MergeItemsSuffix { get; init; } = "items";
    public string MergePull { get; init; } = "Bring here";
    public string MergePush { get; init; } = "Move there";
    public string MergePrecheckWarn { get; init; } = "A pre-check was already printed for this bill: print it again after the merge.";
    /// <summary>
    /// BillMergePick.ConfirmText fills the three confirmation templates below with string.Replace,
    /// which replaces every occurrence of a placeholder. Both {bill} marks in the pull text
    /// therefore get the label. In the push text, {amount} is the current bill's total rather than
    /// the other bill's.
    /// </summary>
    public string MergeConfirmTitle { get; init; } = "Confirm";
    /// <summary>{bill}, {amount}: the other bill's items come into this one.</summary>
    public string MergeConfirmPull { get; init; } = "Move all items of {bill} ({amount}) into this bill? {bill} will close.";
    /// <summary>{bill}, {amount}: this bill's items go to the other one.</summary>
    public string MergeConfirmPush { get; init; } = "Move all items of this bill ({amount}) into {bill}? This bill will close.";
    /// <summary>{table}: this bill moves to that table.</summary>
    public string MergeConfirmTable { get; init; } = "Move this bill to table {table}?";
    public string MergeBack { get; init; } = "Back";
    public string MergeConfirmBtn { get; init; } = "Confirm";
    public string MergeMovedDone { get; init; } = "The bill moved to the new table";
    public string MergeDone { get; init; } = "Bills merged";

    /// <summary>
    /// Built with no initializer, so it carries exactly the English defaults above.
    /// </summary>
    private static readonly PosHallTimelineTexts En = new();

    /// <summary>
    /// Any property added to the record must also be set here, or Russian users see its English
    /// default.
    /// </summary>
    private static readonly PosHallTimelineTexts Ru = new()
    {
        Timeline = "Расписание столов", PrevDay = "Предыдущий день", Today = "Сегодня", NextDay = "Следующий день",
        Count = "Броней: {n}", Hint = "Нажмите на пустое место в ряду стола, чтобы забронировать; на бронь — чтобы открыть её.",
        NoTables = "У точки пока нет столов.", NoTable = "Без стола", NewAt = "Новая бронь · {table} · {t}",
        BusyNow = "занят сейчас", Seating = "Сидят", Conflict = "пересекается с другой бронью",
        OverlapWarning = "Это время пересекается с другой бронью этого стола.", EditTitle = "Бронь",
        CompletedHint = "Бронь завершена, её уже не изменить.", Edit = "Изменить", Save = "Сохранить",
        UpdateRejected = "Бронь не изменилась. Попробуйте ещё раз.", Updated = "Бронь изменена",
        MergeOpen = "Объединить или пересадить", MergeTitle = "Объединить счета или пересадить за стол",
        MergeSectionOpenBills = "Открытые счета", MergeNoOpenBills = "Других открытых счетов нет.",
        MergeSectionMoveTable = "Пересадить за свободный стол", MergeNoFreeTables = "Свободных столов нет.",
        MergeCancel = "Отмена", MergeItemsSuffix = "поз.", MergePull = "Забрать сюда", MergePush = "Перенести туда",
        MergePrecheckWarn = "По этому счёту уже печатался пречек: после объединения напечатайте его заново.",
        MergeConfirmTitle = "Подтверждение",
        MergeConfirmPull = "Перенести все позиции {bill} ({amount}) в этот счёт? {bill} закроется.",
        MergeConfirmPush = "Перенести все позиции этого счёта ({amount}) в {bill}? Этот счёт закроется.",
        MergeConfirmTable = "Пересадить этот счёт за стол {table}?", MergeBack = "Назад", MergeConfirmBtn = "Подтвердить",
        MergeMovedDone = "Счёт перенесён за новый стол", MergeDone = "Счета объединены",
    };

    /// <summary>
    /// Returns a shared instance, not a copy. Any locale that MoneyTexts.IsRu does not accept,
    /// including null, gets English.
    /// </summary>
    public static PosHallTimelineTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Fills one placeholder per call, so NewAt, which holds both {table} and {t}, needs two
    /// chained calls.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
