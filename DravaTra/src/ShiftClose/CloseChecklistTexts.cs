/*
 * Holds the close checklist's words and its difference question, with English as the property
 * defaults and a Russian instance; ForLocale picks one, and Fill replaces several placeholders in
 * one call, as DiffBody needs five.
 */
using DravaTra.Money;

namespace DravaTra.ShiftClose;

/// <summary>Words of the shift close checklist and its difference question. English by default; Russian built in.</summary>
public sealed record CloseChecklistTexts
{
    public string Title { get; init; } = "Before closing the shift";
    public string Hint { get; init; } = "You can close anyway; what is left stays open for the next shift.";
    public string Open { get; init; } = "Open";
    /// <summary>{n}: how many.</summary>
    public string OpenBills { get; init; } = "Open bills: {n}";
    /// <summary>
    /// CloseChecklist.Label picks OpenBills through Holds by the item's kind and fills {n} with its
    /// count in the current culture; CloseChecklist.Items drops kinds whose count is 0, so its
    /// items never show {n} as 0.
    /// </summary>
    public string Unsent { get; init; } = "Items not sent to the kitchen: {n}";
    public string SyncWaiting { get; init; } = "Operations waiting to be sent: {n}";
    public string SyncFailed { get; init; } = "Operations the server refused: {n}";
    public string Fiscal { get; init; } = "Fiscal receipts to settle: {n}";
    public string Holds { get; init; } = "Card holds still open: {n}";
    /// <summary>
    /// CloseChecklist.ConfirmDiff decides when this question is due: never on a blind close,
    /// otherwise when the difference exceeds the tolerance plus 0.004, e.g. counted 1000, expected
    /// 990 and tolerance 5 gives 10 &gt; 5.004, so it asks.
    /// </summary>
    public string DiffTitle { get; init; } = "Big cash difference";
    /// <summary>{counted}, {expected}, {kind}, {diff}, {tolerance}.</summary>
    public string DiffBody { get; init; } = "Counted {counted}, expected {expected}: {kind} {diff}, more than the allowed {tolerance}. Close with this count?";
    public string DiffOk { get; init; } = "Close anyway";
    public string DiffBack { get; init; } = "Recount";
    public string ZKkt { get; init; } = "Z report on the fiscal register";
    public string ZKktHint { get; init; } = "The fiscal register's shift is still open: take its Z report too.";

    /// <summary>
    /// Ru sets all fifteen properties; both instances are shared and init-only, so adjusted words
    /// come from a with-expression copy.
    /// </summary>
    private static readonly CloseChecklistTexts En = new();

    private static readonly CloseChecklistTexts Ru = new()
    {
        Title = "Перед закрытием смены", Hint = "Закрыть можно и так: незавершённое останется следующей смене.", Open = "Открыть",
        OpenBills = "Открытых счетов: {n}", Unsent = "Не отправлено на кухню: {n}", SyncWaiting = "Ждут отправки операций: {n}",
        SyncFailed = "Отклонено сервером операций: {n}", Fiscal = "Фискальных чеков к завершению: {n}", Holds = "Открытых холдов карт: {n}",
        DiffTitle = "Большое расхождение", DiffBody = "Посчитано {counted}, ожидалось {expected}: {kind} {diff}, больше допуска {tolerance}. Закрыть с этим пересчётом?",
        DiffOk = "Закрыть", DiffBack = "Пересчитать", ZKkt = "Z-отчёт на ККТ", ZKktHint = "Смена на ККТ ещё открыта: снимите и её Z-отчёт.",
    };

    public static CloseChecklistTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, params (string Key, string Value)[] values) => MoneyTexts.Fill(template, values);
}
