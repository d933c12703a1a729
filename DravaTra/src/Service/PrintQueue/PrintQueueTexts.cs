/*
 * Holds every string of the print-queue screen and the failed-prints list as one immutable record.
 * It has English defaults and a Russian instance. ForLocale picks between them with
 * MoneyTexts.IsRu. Templates carrying {n}, {time} or {reason} are completed through Fill, which
 * hands the work to MoneyTexts.Fill.
 */
using DravaTra.Money;

namespace DravaTra.Service.PrintQueue;

/// <summary>Texts of the print queue and the failed-prints list. English by default; Russian built in.</summary>
public sealed record PrintQueueTexts
{
    public string Title { get; init; } = "Print queue";
    public string NeedBridge { get; init; } = "Shows the jobs waiting on the device bridge and the papers that did not print.";
    public string Close { get; init; } = "Close";
    public string BridgeSection { get; init; } = "Waiting on the bridge";
    /// <summary>
    /// {n} is filled through Fill under the key "n" with the minute count that marks a job as
    /// stuck.
    /// </summary>
    public string Hint { get; init; } = "A job waiting {n} minutes or more is stuck and can be cancelled.";
    /// <summary>
    /// NoneReady and Empty carry the same wording in both languages, so changing one does not
    /// change the other.
    /// </summary>
    public string NoneReady { get; init; } = "Nothing is waiting.";
    public string Empty { get; init; } = "Nothing is waiting.";
    public string NoBridge { get; init; } = "The device bridge does not answer.";
    public string OldBridge { get; init; } = "This bridge does not show its queue. Update the bridge.";
    /// <summary>
    /// Filled under the key "n" with the minutes the job has waited.
    /// </summary>
    public string Waiting { get; init; } = "waiting {n} min";
    /// <summary>
    /// Filled under the key "n" with the attempt count.
    /// </summary>
    public string Attempts { get; init; } = "{n} attempts";
    public string CancelJob { get; init; } = "Cancel job";
    public string Cancelled { get; init; } = "The job is cancelled.";
    public string CancelPrinting { get; init; } = "The printer is already printing this job.";
    public string CancelGone { get; init; } = "The job is no longer in the queue.";
    public string CancelFailed { get; init; } = "The job could not be cancelled.";
    public string FailedSection { get; init; } = "Did not print";
    public string FailedHint { get; init; } = "Papers of this session that did not come out. Retry prints the same paper once.";
    public string FailedEmpty { get; init; } = "Every paper printed.";
    /// <summary>
    /// Filled under the key "time".
    /// </summary>
    public string AtTime { get; init; } = "at {time}";
    public string MayHavePrinted { get; init; } = "It may have printed: check the printer before a retry.";
    public string Retry { get; init; } = "Retry";
    public string RetrySelected { get; init; } = "Retry selected";
    public string Dismiss { get; init; } = "Dismiss";
    public string Retried { get; init; } = "Printed again.";
    public string RetryQueued { get; init; } = "Queued: it prints when the printer is back.";
    /// <summary>
    /// Filled under the key "reason" with the failure text of the retried print.
    /// </summary>
    public string RetryFailed { get; init; } = "Did not print: {reason}";
    /// <summary>
    /// One name for each kind of paper as the failed list shows it; KindOther is the generic word.
    /// </summary>
    public string KindPrecheck { get; init; } = "Pre-check";
    public string KindShiftSlip { get; init; } = "Cash slip";
    public string KindReceiptCopy { get; init; } = "Receipt copy";
    public string KindWriteoff { get; init; } = "Write-off";
    public string KindOther { get; init; } = "Paper";

    /// <summary>
    /// En is the record with all defaults. Because the record has init setters, a caller can derive
    /// a variant with `with` and leave this shared instance unchanged.
    /// </summary>
    public static PrintQueueTexts En { get; } = new();

    /// <summary>
    /// Every property is set here. A property left out of this initializer would keep its English
    /// default, since Ru is built from the same record.
    /// </summary>
    public static PrintQueueTexts Ru { get; } = new()
    {
        Title = "Очередь печати", NeedBridge = "Задания, ждущие на мосту устройств, и бумаги, которые не напечатались.",
        Close = "Закрыть", BridgeSection = "Ждут на мосту", Hint = "Задание, ждущее {n} мин и дольше, зависло — его можно отменить.",
        NoneReady = "Ничего не ждёт.", Empty = "Ничего не ждёт.", NoBridge = "Мост устройств не отвечает.",
        OldBridge = "Этот мост не показывает очередь. Обновите мост.", Waiting = "ждёт {n} мин", Attempts = "попыток: {n}",
        CancelJob = "Отменить", Cancelled = "Задание отменено.", CancelPrinting = "Принтер уже печатает это задание.",
        CancelGone = "Задания уже нет в очереди.", CancelFailed = "Отменить задание не удалось.", FailedSection = "Не напечатано",
        FailedHint = "Бумаги этой смены, которые не вышли. Повтор печатает ту же бумагу один раз.", FailedEmpty = "Всё напечатано.",
        AtTime = "в {time}", MayHavePrinted = "Могло напечататься: проверьте принтер перед повтором.", Retry = "Повторить",
        RetrySelected = "Повторить выбранные", Dismiss = "Убрать", Retried = "Напечатано повторно.",
        RetryQueued = "В очереди: напечатается, когда принтер вернётся.", RetryFailed = "Не напечатано: {reason}",
        KindPrecheck = "Пречек", KindShiftSlip = "Кассовый ордер", KindReceiptCopy = "Копия чека", KindWriteoff = "Списание",
        KindOther = "Бумага",
    };

    /// <summary>
    /// Returns the Russian set only when MoneyTexts.IsRu accepts the locale; any other answer
    /// yields English.
    /// </summary>
    public static PrintQueueTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Passes the template, the placeholder key without braces, and the value straight on to
    /// MoneyTexts.Fill.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
