/*
 * Keeps the labels, hints and messages for splitting a bill into equal parts, with English as
 * declared and Russian in a shared Ru instance that sets every property. ForLocale chooses the
 * set, and Fill puts one value into one placeholder of a template through MoneyTexts.Fill.
 */
namespace DravaTra.Money;

/// <summary>Texts of the equal split ("friends settle"). English by default; Russian built in.</summary>
public sealed record EqualSplitTexts
{
    public string Title { get; init; } = "Split equally";
    public string Command { get; init; } = "Split equally";
    public string Parts { get; init; } = "Parts";
    public string PerPart { get; init; } = "Each part";
    public string Cash { get; init; } = "Cash";
    public string Card { get; init; } = "Card";
    public string PayRest { get; init; } = "Pay the rest";
    /// <summary>
    /// LastPartHint matches EqualSplit.Compute, where the last part is not the rounded average but
    /// exactly what remains of the bill.
    /// </summary>
    public string LastPartHint { get; init; } = "This is the last part: it takes whatever is left.";
    public string Remaining { get; init; } = "Remaining";
    public string Paid { get; init; } = "Part paid";
    /// <summary>Receipt line of one part: {n} of {count}.</summary>
    public string PartLine { get; init; } = "Part {n} of {count}";
    /// <summary>
    /// PartLine and PartOf each carry two placeholders, so filling one takes two Fill calls: for
    /// the second of three parts, n gets 2 and count gets 3.
    /// </summary>
    public string PartOf { get; init; } = "{n} of {count}";
    public string Unsent { get; init; } = "Send the new items to the kitchen first.";
    public string Offline { get; init; } = "No connection: the split needs the server.";
    public string Blocked { get; init; } = "This bill cannot be split now.";

    public static EqualSplitTexts Ru { get; } = new()
    {
        Title = "Разделить поровну", Command = "Поровну", Parts = "Частей", PerPart = "Каждая часть",
        Cash = "Наличные", Card = "Карта", PayRest = "Оплатить остаток",
        LastPartHint = "Это последняя часть: в неё входит весь остаток.", Remaining = "Осталось",
        Paid = "Часть оплачена", PartLine = "Часть {n} из {count}", PartOf = "{n} из {count}",
        Unsent = "Сначала отправьте новые позиции на кухню.", Offline = "Нет связи: разделение требует сервера.",
        Blocked = "Этот счёт сейчас нельзя разделить.",
    };

    /// <summary>
    /// Unlike Ru, the English set is not cached, so every non-Russian call builds a fresh record
    /// from the defaults.
    /// </summary>
    public static EqualSplitTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
