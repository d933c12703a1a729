/*
 * Holds the strings of the gift card window as init-only record properties: the number lookup, the
 * card's state line, amount and method, confirmation, done and receipt lines, and the errors.
 * PosGiftCardLoadMessages, PosGiftCardLoad.BlockedText and ErrorText, LoadRefusalNames,
 * GiftCardLoadMessages and PosGiftCardLoadParse pick fields from an instance by mode, reason or
 * error code. ForLocale chooses the shared En or Ru instance. Fill puts values into the braced
 * keys ({last4}, {balance}, {amount}, {card}, {method}).
 */
namespace DravaTra.Money.GiftCardLoad;

/// <summary>Texts of the gift card load, activation and balance check. English by default; Russian built in.</summary>
public sealed record PosGiftCardLoadTexts
{
    public string Command { get; init; } = "Load gift card";
    public string Title { get; init; } = "Gift card";
    public string LoadTitle { get; init; } = "Load or activate a gift card";
    public string RootTitle { get; init; } = "Gift card balance";
    public string RootHint { get; init; } = "Scan or type the card number.";
    public string Help { get; init; } = "Scan the card or type its number, check it, then enter the amount.";
    public string NumberLabel { get; init; } = "Card number";
    public string NumberPlaceholder { get; init; } = "Card number";
    public string NumberHint { get; init; } = "Letters and digits as printed on the card.";
    public string Check { get; init; } = "Check";
    public string Checking { get; init; } = "Checking…";
    public string Apply { get; init; } = "Check card";
    /// <summary>
    /// BalanceText fills last4 and then balance, the balance being minor units / 100 with two
    /// decimals plus the currency. For example, last4 "1234" and 250050 minor in "USD" give "Card
    /// ··1234 · balance 2500.50 USD".
    /// </summary>
    public string StateLoad { get; init; } = "Card ··{last4} · balance {balance}";
    public string StateNew { get; init; } = "A new card — it is activated with the first amount.";
    /// <summary>
    /// Chosen over StateNew when the Activate mode has InPool set.
    /// </summary>
    public string StateNewPool { get; init; } = "A new card of this location — it is activated with the first amount.";
    /// <summary>
    /// BlockedText uses this for "invalid". PosGiftCardLoadParse.Check uses it when the normalized
    /// text is longer than 24 or holds a character other than A–Z or a digit; shorter valid-looking
    /// text gets no problem.
    /// </summary>
    public string BlockedInvalid { get; init; } = "This is not a gift card number.";
    public string BlockedExpired { get; init; } = "The card has expired.";
    /// <summary>
    /// Used for both "blocked" and "frozen", and the next one for "foreign" and "other_account".
    /// </summary>
    public string BlockedFrozen { get; init; } = "The card is blocked.";
    public string BlockedForeign { get; init; } = "The card belongs to another business.";
    public string BlockedNotReloadable { get; init; } = "This card cannot be loaded.";
    /// <summary>
    /// Used for any blocked reason that BlockedText does not name, null included.
    /// </summary>
    public string BlockedOther { get; init; } = "The card cannot take money now.";
    public string AmountLabel { get; init; } = "Amount";
    public string AmountPlaceholder { get; init; } = "Amount";
    public string AmountRequired { get; init; } = "Enter the amount.";
    /// <summary>
    /// GiftCardLoadMessages.MoneyError shows this for the error "amount". The text repeats
    /// GiftCardLoadRule's MinMinor 100 and MaxMinor 10 000 000 (1.00 to 100 000.00), so the text
    /// and the constants change together.
    /// </summary>
    public string ErrorAmount { get; init; } = "The amount is from 1 to 100 000.";
    public string MethodLabel { get; init; } = "Method";
    public string MethodCash { get; init; } = "Cash";
    public string MethodCard { get; init; } = "Card";
    public string Cash { get; init; } = "Paid in cash";
    public string Card { get; init; } = "Paid by card";
    public string SummaryLoad { get; init; } = "Load {amount} onto {card}, {method}.";
    public string SummaryActivate { get; init; } = "Activate {card} with {amount}, {method}.";
    /// <summary>
    /// ConfirmText fills {amount} and, when last4 is given, appends " · ••" and the last four, e.g.
    /// "Load 50.00 · ••1234". With a Blocked or null mode it returns null.
    /// </summary>
    public string ConfirmLoad { get; init; } = "Load {amount}";
    public string ConfirmActivate { get; init; } = "Activate with {amount}";
    public string Confirm { get; init; } = "Confirm";
    public string Cancel { get; init; } = "Cancel";
    public string Done { get; init; } = "Done";
    public string DoneClose { get; init; } = "Close";
    public string DoneLoad { get; init; } = "Card ··{last4} loaded · balance {balance}";
    public string DoneActivate { get; init; } = "Card ··{last4} activated · balance {balance}";
    public string DoneDuplicate { get; init; } = "This operation was already recorded; nothing was charged twice.";
    public string ReceiptTitle { get; init; } = "Gift card done";
    public string ReceiptLoad { get; init; } = "Gift card ··{last4} loaded";
    public string ReceiptActivate { get; init; } = "Gift card ··{last4} activated";
    public string ReceiptBalance { get; init; } = "Balance";
    public string ReceiptLoadDuplicate { get; init; } = "Already recorded — nothing was charged twice.";
    /// <summary>
    /// LoadRefusalNames.FailureMessage gives this for "session" or "no_session".
    /// </summary>
    public string NoSession { get; init; } = "Sign in again to check cards.";
    /// <summary>
    /// ErrorText returns this before looking at the code whenever offline is true. FailureMessage
    /// also returns it for "offline" and "network".
    /// </summary>
    public string ErrOffline { get; init; } = "No connection — gift cards need the server.";
    /// <summary>
    /// Used for "code_taken" and "taken"; the next one for "limit", "over_limit" and "max_balance".
    /// </summary>
    public string ErrCodeTaken { get; init; } = "The card changed since the check — check it again.";
    public string ErrLimit { get; init; } = "The card's limit would be exceeded.";
    public string ErrForbidden { get; init; } = "You may not load gift cards.";
    /// <summary>
    /// The fallback of ErrorText for an unknown code, and of CheckText when the error is blank.
    /// </summary>
    public string ErrFailed { get; init; } = "The gift card operation failed.";
    public string ErrNetworkRetryTitle { get; init; } = "No answer";
    /// <summary>
    /// ErrorText gives this for any code starting with "network:", the prefix
    /// GiftCardLoadException's Code carries when the request got no answer.
    /// </summary>
    public string ErrNetworkRetryText { get; init; } = "The server did not answer. The operation may or may not have gone through — repeating it cannot charge twice.";
    public string ErrNetworkRetrySame { get; init; } = "Repeat";
    public string ErrNetworkRetryAnother { get; init; } = "Stop";

    public static PosGiftCardLoadTexts En { get; } = new();

    /// <summary>
    /// Every property is set here. A property missing from this list keeps its English default in
    /// Ru.
    /// </summary>
    public static PosGiftCardLoadTexts Ru { get; } = new()
    {
        Command = "Пополнить карту", Title = "Подарочная карта", LoadTitle = "Пополнение или активация карты", RootTitle = "Баланс подарочной карты",
        RootHint = "Отсканируйте или введите номер карты.", Help = "Отсканируйте карту или введите номер, проверьте её и введите сумму.",
        NumberLabel = "Номер карты", NumberPlaceholder = "Номер карты", NumberHint = "Буквы и цифры, как напечатано на карте.",
        Check = "Проверить", Checking = "Проверяем…", Apply = "Проверить карту", StateLoad = "Карта ··{last4} · баланс {balance}",
        StateNew = "Новая карта — активируется первой суммой.", StateNewPool = "Новая карта этой точки — активируется первой суммой.",
        BlockedInvalid = "Это не номер подарочной карты.", BlockedExpired = "Срок карты истёк.", BlockedFrozen = "Карта заблокирована.",
        BlockedForeign = "Карта другого бизнеса.", BlockedNotReloadable = "Эту карту нельзя пополнить.", BlockedOther = "Карта сейчас не принимает деньги.",
        AmountLabel = "Сумма", AmountPlaceholder = "Сумма", AmountRequired = "Введите сумму.", ErrorAmount = "Сумма — от 1 до 100 000.",
        MethodLabel = "Способ", MethodCash = "Наличные", MethodCard = "Карта", Cash = "Оплата наличными", Card = "Оплата картой",
        SummaryLoad = "Пополнить {card} на {amount}, {method}.", SummaryActivate = "Активировать {card} на {amount}, {method}.",
        ConfirmLoad = "Пополнить на {amount}", ConfirmActivate = "Активировать на {amount}", Confirm = "Подтвердить", Cancel = "Отмена",
        Done = "Готово", DoneClose = "Закрыть", DoneLoad = "Карта ··{last4} пополнена · баланс {balance}",
        DoneActivate = "Карта ··{last4} активирована · баланс {balance}", DoneDuplicate = "Операция уже была проведена; повторно ничего не списано.",
        ReceiptTitle = "Операция по карте проведена", ReceiptLoad = "Карта ··{last4} пополнена", ReceiptActivate = "Карта ··{last4} активирована",
        ReceiptBalance = "Баланс", ReceiptLoadDuplicate = "Уже проведено — повторно ничего не списано.", NoSession = "Войдите заново, чтобы проверять карты.",
        ErrOffline = "Нет связи — для подарочных карт нужен сервер.", ErrCodeTaken = "Карта изменилась после проверки — проверьте её заново.",
        ErrLimit = "Будет превышен лимит карты.", ErrForbidden = "Вам нельзя пополнять подарочные карты.", ErrFailed = "Операция с картой не прошла.",
        ErrNetworkRetryTitle = "Нет ответа", ErrNetworkRetryText = "Сервер не ответил. Операция могла пройти или нет — повтор не спишет деньги дважды.",
        ErrNetworkRetrySame = "Повторить", ErrNetworkRetryAnother = "Остановить",
    };

    /// <summary>
    /// PosGiftCardLoadParse calls this with CultureInfo.CurrentUICulture.Name. Any locale that
    /// MoneyTexts.IsRu does not accept gets En.
    /// </summary>
    public static PosGiftCardLoadTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Fill replaces one key per call, so BalanceText nests two calls for StateLoad.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
