/*
 * Holds every text of the refund to store credit, with English as each property's default and a
 * Russian instance that sets all of them over. ForLocale picks one, BlockText in PosStoreCredit
 * maps each StoreCreditBlock to one of the block texts, and the braced keys such as {who},
 * {amount}, {number}, {last4} and {code} are filled by MoneyTexts.Fill through PosStoreCredit.Fill
 * or FillWho.
 */
namespace DravaTra.Money.StoreCredit;

/// <summary>Texts of the refund to store credit. English by default; Russian built in.</summary>
public sealed record PosStoreCreditTexts
{
    public string Command { get; init; } = "Refund to credit";
    public string CommandOff { get; init; } = "Refunds to store credit are off for this location.";
    public string Method { get; init; } = "Store credit";
    /// <summary>
    /// {who} is filled by FillWho with WhoGuest, WhoCustomer or WhoClient, chosen by business type:
    /// a cafe gets "guest", a shop "customer".
    /// </summary>
    public string MethodHint { get; init; } = "The {who} gets a credit code for the refund instead of money.";
    public string EmailLabel { get; init; } = "E-mail for the code";
    public string EmailPlaceholder { get; init; } = "name@example.com (optional)";
    public string EmailInvalid { get; init; } = "Check the e-mail.";
    public string ConfirmTitle { get; init; } = "Refund to credit";
    /// <summary>
    /// Keys are filled by name, not position, so the Russian text can order amount, number and who
    /// differently.
    /// </summary>
    public string ConfirmMessage { get; init; } = "Issue {amount} of store credit to the {who} for receipt #{number}?";
    public string ConfirmOk { get; init; } = "Issue credit";
    public string Done { get; init; } = "Store credit issued · {last4}";
    public string IssuedTitle { get; init; } = "Store credit";
    public string IssuedMessage { get; init; } = "{amount} of credit is on the code {code}";
    public string IssuedEmailed { get; init; } = "The code was e-mailed.";
    /// <summary>
    /// Unlike CommandOff, which BlockText returns for Off, these block texts are short lowercase
    /// fragments.
    /// </summary>
    public string BlockOffline { get; init; } = "needs the server";
    public string BlockExchange { get; init; } = "not for an exchange";
    public string BlockNotSale { get; init; } = "only for a valid sale";
    public string BlockOrigin { get; init; } = "the sale was paid from stored value";
    public string WhoGuest { get; init; } = "guest";
    public string WhoCustomer { get; init; } = "customer";
    public string WhoClient { get; init; } = "client";

    public static PosStoreCreditTexts En { get; } = new();

    public static PosStoreCreditTexts Ru { get; } = new()
    {
        Command = "Возврат на депозит", CommandOff = "Возврат на депозит в этой точке выключен.", Method = "Депозит",
        MethodHint = "Вместо денег {who} получает код депозита на сумму возврата.", EmailLabel = "E-mail для кода",
        EmailPlaceholder = "name@example.com (необязательно)", EmailInvalid = "Проверьте e-mail.", ConfirmTitle = "Возврат на депозит",
        ConfirmMessage = "Выдать депозит {amount} по чеку №{number} ({who})?", ConfirmOk = "Выдать депозит",
        Done = "Депозит выдан · {last4}", IssuedTitle = "Депозит", IssuedMessage = "{amount} на коде {code}", IssuedEmailed = "Код отправлен на e-mail.",
        BlockOffline = "нужен сервер", BlockExchange = "не для обмена", BlockNotSale = "только для действующей продажи",
        BlockOrigin = "продажа оплачена с карты или депозита", WhoGuest = "гость", WhoCustomer = "покупатель", WhoClient = "клиент",
    };

    /// <summary>
    /// Any locale that IsRu does not accept gets the English texts.
    /// </summary>
    public static PosStoreCreditTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
