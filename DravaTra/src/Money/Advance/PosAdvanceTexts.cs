/*
 * Collects every text of the advance dialog as init-only record properties that default to
 * English, plus a Russian instance that sets all of them. ForLocale picks the instance, Fill puts
 * an error message into the templates that hold {error}, and Why turns an AdvanceBlock into the
 * sentence shown to the cashier.
 */
namespace DravaTra.Money.Advance;

/// <summary>Texts of the advance (prepayment). English by default; Russian built in.</summary>
public sealed record PosAdvanceTexts
{
    public string Command { get; init; } = "Advance";
    public string Title { get; init; } = "Advance payment";
    public string Hint { get; init; } = "The guest prepays the order; a prepayment receipt is printed.";
    public string Loading { get; init; } = "Loading the order…";
    public string Prepaid { get; init; } = "Prepaid";
    public string Remaining { get; init; } = "Still due:";
    public string AmountLabel { get; init; } = "Amount";
    /// <summary>
    /// Worded for the TooMuch result of PosAdvances.Check, which allows up to the remaining amount
    /// rounded to cents plus 0.004: with 10.00 due, 10.01 is too much.
    /// </summary>
    public string TooMuch { get; init; } = "More than the order still owes.";
    public string Method { get; init; } = "Method";
    public string Cash { get; init; } = "Cash";
    public string Card { get; init; } = "Card";
    public string CardNote { get; init; } = "Charge the card on the terminal first, then confirm.";
    public string Confirm { get; init; } = "Take advance";
    public string Cancel { get; init; } = "Cancel";
    public string Close { get; init; } = "Close";
    public string Retry { get; init; } = "Try again";
    public string Saving { get; init; } = "Recording the advance…";
    public string Taken { get; init; } = "The advance is taken.";
    /// <summary>
    /// Holds {error}. Pass it through Fill so a blank fiscal error reads as a dash instead of
    /// leaving the raw placeholder in the text.
    /// </summary>
    public string FiscalFailed { get; init; } = "The advance is taken, but the receipt was not printed: {error}";
    /// <summary>
    /// Also filled through Fill. Its question fits an attempt the server neither refused nor
    /// confirmed, which may be sent again under the same attempt key.
    /// </summary>
    public string NotSignalled { get; init; } = "The server did not confirm the advance ({error}). Send the same advance again?";
    public string Error { get; init; } = "The advance was not taken";
    public string LineName { get; init; } = "Advance payment";
    /// <summary>
    /// Doubles as the fallback text: Why returns it for NoOrder, for None and for any block value
    /// its switch does not list.
    /// </summary>
    public string WhyNoOrder { get; init; } = "Save the order first: an advance is taken for a saved order.";
    public string WhyUnsent { get; init; } = "Send the new lines first: the advance is taken for the saved order.";
    public string WhyOffline { get; init; } = "No connection — the advance needs the server.";
    public string WhyShift { get; init; } = "Open the cash shift first.";
    public string WhyNothingDue { get; init; } = "The order owes nothing.";
    public string WhyStale { get; init; } = "The order has just changed or its receipt is being made. Open it again.";

    /// <summary>
    /// Plain new(), so it is exactly the property defaults.
    /// </summary>
    public static PosAdvanceTexts En { get; } = new();

    /// <summary>
    /// Sets all 28 properties; one left out here would show its English default inside the Russian
    /// dialog.
    /// </summary>
    public static PosAdvanceTexts Ru { get; } = new()
    {
        Command = "Аванс", Title = "Аванс", Hint = "Гость вносит предоплату за заказ; пробивается чек предоплаты.",
        Loading = "Загружаем заказ…", Prepaid = "Уже внесено", Remaining = "Осталось:", AmountLabel = "Сумма",
        TooMuch = "Больше, чем осталось по заказу.", Method = "Способ", Cash = "Наличные", Card = "Карта",
        CardNote = "Сначала проведите карту на терминале, затем подтвердите.", Confirm = "Принять аванс", Cancel = "Отмена",
        Close = "Закрыть", Retry = "Повторить", Saving = "Проводим аванс…", Taken = "Аванс принят.",
        FiscalFailed = "Аванс принят, но чек не пробит: {error}", NotSignalled = "Сервер не подтвердил аванс ({error}). Отправить тот же аванс ещё раз?",
        Error = "Аванс не принят", LineName = "Предоплата", WhyNoOrder = "Сначала сохраните заказ: аванс принимается по сохранённому заказу.",
        WhyUnsent = "Сначала отправьте новые позиции: аванс принимается по сохранённому заказу.", WhyOffline = "Нет связи — для аванса нужен сервер.",
        WhyShift = "Сначала откройте кассовую смену.", WhyNothingDue = "По заказу ничего не осталось к оплате.",
        WhyStale = "Заказ только что изменился или по нему пробивается чек. Откройте его заново.",
    };

    /// <summary>
    /// Russian only when MoneyTexts.IsRu accepts the locale; every other locale gets the English
    /// instance.
    /// </summary>
    public static PosAdvanceTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>Puts the error text into a template's <c>{error}</c>; an empty error reads "—".</summary>
    public static string Fill(string template, string? error) =>
        MoneyTexts.Fill(template, "error", string.IsNullOrWhiteSpace(error) ? "—" : error.Trim());

    /// <summary>The explanation of a block.</summary>
    public string Why(AdvanceBlock block) => block switch
    {
        AdvanceBlock.Unsent => WhyUnsent,
        AdvanceBlock.Offline => WhyOffline,
        AdvanceBlock.Shift => WhyShift,
        AdvanceBlock.NothingDue => WhyNothingDue,
        AdvanceBlock.StaleState => WhyStale,
        _ => WhyNoOrder,
    };
}
