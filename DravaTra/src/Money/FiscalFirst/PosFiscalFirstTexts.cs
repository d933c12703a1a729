/*
 * Holds the texts of a sale whose receipt is printed before the money is taken: the command that
 * confirms payment, the waiting bar and its recovery choices. English is as declared and Russian
 * is in Ru, which sets every property. ForLocale chooses the set, and Fill fills several
 * placeholders in one call.
 */
namespace DravaTra.Money.FiscalFirst;

/// <summary>Texts of the fiscal-first payment (receipt first, money after). English by default; Russian built in.</summary>
public sealed record PosFiscalFirstTexts
{
    /// <summary>
    /// PosFiscalFirstCommands.Label shows Command with a check mark in front, and Hint shows
    /// CommandHint; Confirm is a separate key despite the same English words.
    /// </summary>
    public string Command { get; init; } = "Payment received";
    public string CommandHint { get; init; } = "The receipt is printed; confirm the guest has paid.";
    public string BarTitle { get; init; } = "The receipt is printed — waiting for the payment";
    /// <summary>
    /// The {method} slot takes MethodCash or MethodCard, which are written in lower case to read
    /// inside the sentence. A single Fill call can pass both the amount pair and the method pair.
    /// </summary>
    public string BarDesc { get; init; } = "Take {amount} by {method}, then confirm.";
    public string MethodCash { get; init; } = "cash";
    public string MethodCard { get; init; } = "card";
    public string Confirm { get; init; } = "Payment received";
    public string ConfirmHint { get; init; } = "Confirm only when the money is really taken.";
    public string RetryTerminal { get; init; } = "Charge the card again";
    public string OtherMethod { get; init; } = "Other method";
    public string Refund { get; init; } = "Refund the receipt";
    public string RefundAsk { get; init; } = "The guest does not pay? The receipt for {amount} is refunded.";
    public string Cancel { get; init; } = "Back";
    public string Checklist { get; init; } = "Receipts printed but not paid: {n}";

    public static PosFiscalFirstTexts En { get; } = new();

    public static PosFiscalFirstTexts Ru { get; } = new()
    {
        Command = "Оплата получена", CommandHint = "Чек пробит; подтвердите, что гость оплатил.",
        BarTitle = "Чек пробит — ждём оплату", BarDesc = "Примите {amount} — {method}, затем подтвердите.",
        MethodCash = "наличными", MethodCard = "картой", Confirm = "Оплата получена",
        ConfirmHint = "Подтверждайте, только когда деньги действительно получены.", RetryTerminal = "Провести карту ещё раз",
        OtherMethod = "Другой способ", Refund = "Вернуть чек", RefundAsk = "Гость не платит? Чек на {amount} будет возвращён.",
        Cancel = "Назад", Checklist = "Чеки пробиты, но не оплачены: {n}",
    };

    /// <summary>
    /// Returns one of the two shared, immutable instances rather than building a new one per call.
    /// </summary>
    public static PosFiscalFirstTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, params (string Key, string Value)[] values) => MoneyTexts.Fill(template, values);
}
