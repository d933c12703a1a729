/*
 * Supplies the wording for the register commands whose logic is in PosPcCommands: dine-in/to-go,
 * the no-sale drawer dialog, item info, price check, the lock screen and the customer's credit
 * chip. The English wording is the record's defaults, and the Russian set overrides them by init.
 * ForLocale hands out one shared immutable instance per language. Templates hold named
 * placeholders such as {amount} or {who}, which callers fill through Fill with the bare key.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the register's own commands: drawer, price check, item info, dine-in/to-go, lock and the credit chip.</summary>
public sealed record PosPcCommandTexts
{
    public string Cancel { get; init; } = "Cancel";
    /// <summary>
    /// These label the toggle whose target DineInNext computes. It lowercases the type and turns
    /// underscores into hyphens, so DINE_IN or a blank type leads to pickup, and pickup, takeaway,
    /// takeout or to-go lead back to dine-in. Any other type gets null.
    /// </summary>
    public string DineIn { get; init; } = "Dine in";
    public string ToGo { get; init; } = "To go";
    public string DrawerOpen { get; init; } = "Open drawer";
    public string DrawerTitle { get; init; } = "Open the cash drawer";
    public string DrawerHint { get; init; } = "Opening without a sale is logged with its reason.";
    public string DrawerReason { get; init; } = "Reason";
    /// <summary>
    /// The reason labels are what DrawerDetail joins with a trimmed comment. For example, Cash
    /// check with the comment " till short " gives "Cash check · till short". Without a comment the
    /// label stands alone.
    /// </summary>
    public string ReasonChange { get; init; } = "Change";
    public string ReasonCashCheck { get; init; } = "Cash check";
    public string ReasonMistake { get; init; } = "Mistake";
    public string ReasonOther { get; init; } = "Other";
    public string DrawerComment { get; init; } = "Comment";
    public string DrawerCommentRequired { get; init; } = "Write why the drawer is opened.";
    public string DrawerConfirm { get; init; } = "Open";
    /// <summary>
    /// DrawerFrom counts only a 2xx bridge answer as opened and an undelivered request as no
    /// bridge; any other answer is a failure. DrawerJournalDetail passes a detail to the risk
    /// journal only for an opened kick.
    /// </summary>
    public string DrawerOpened { get; init; } = "Drawer opened";
    public string DrawerFailed { get; init; } = "The drawer did not open.";
    public string NeedBridge { get; init; } = "The drawer opens through the bridge, which is not connected.";
    public string ItemInfo { get; init; } = "Item info";
    public string ItemInfoPickHint { get; init; } = "Tap an item to see its card.";
    public string ItemInfoCancel { get; init; } = "Done";
    public string PriceCheck { get; init; } = "Price check";
    public string PriceTitle { get; init; } = "Price check";
    public string PriceIntro { get; init; } = "Find an item's price without adding it.";
    /// <summary>
    /// PriceLookup trims the query and matches it inside names ignoring case, but against codes
    /// only as a whole. It keeps each item id once and takes one hit beyond the limit to decide
    /// PriceMore: with a limit of 20 and 21 matches, 20 show and the more line appears.
    /// </summary>
    public string PricePlaceholder { get; init; } = "Name or code";
    public string PriceClose { get; init; } = "Close";
    public string PriceNotAdded { get; init; } = "Nothing is added to the ticket.";
    /// <summary>{q} is the query.</summary>
    public string PriceNotFound { get; init; } = "Nothing found for “{q}”.";
    /// <summary>{n} is how many are shown.</summary>
    public string PriceMore { get; init; } = "Only the first {n} are shown; type more to narrow.";
    public string PriceStopped { get; init; } = "On the stop list";
    public string Lock { get; init; } = "Lock";
    /// <summary>
    /// LockOwner prefers the PIN operator's trimmed name over the signed-in person's. LockedByLine
    /// fills LockedBy with it and gives no line when the name is blank.
    /// </summary>
    public string LockTitle { get; init; } = "The register is locked";
    public string LockHint { get; init; } = "Enter a PIN to continue.";
    public string LockSignOut { get; init; } = "Sign out";
    public string LockSignOutHint { get; init; } = "Signs this register out of the account.";
    /// <summary>{who} is who locked.</summary>
    public string LockedBy { get; init; } = "Locked by {who}";
    /// <summary>{amount} is money.</summary>
    public string CreditHas { get; init; } = "Credit {amount}";
    public string CreditHasTip { get; init; } = "The customer has money on account.";
    /// <summary>
    /// CreditChipOf treats a balance within 0.004 of zero as zero. Above that the chip is Credit;
    /// below it the chip is Owed with the amount negated, so a balance of -12.5 reads Owes with
    /// money(12.5). A failed read shows Stale even when a value is present.
    /// </summary>
    public string CreditOwed { get; init; } = "Owes {amount}";
    public string CreditOwedTip { get; init; } = "The customer has an unpaid tab.";
    public string CreditZero { get; init; } = "No balance";
    public string CreditZeroTip { get; init; } = "The customer's balance is zero.";
    public string CreditStale { get; init; } = "Balance unknown";
    public string CreditStaleTip { get; init; } = "The balance could not be read; tap to try again.";
    /// <summary>
    /// The loading chip uses this one string for both its line and its tooltip.
    /// </summary>
    public string CreditLoading { get; init; } = "Balance…";
    /// <summary>{date} is when the balance was computed.</summary>
    public string CreditCheckedAt { get; init; } = "(as of {date})";

    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    public static PosPcCommandTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosPcCommandTexts En = new();

    private static readonly PosPcCommandTexts Ru = new()
    {
        Cancel = "Отмена", DineIn = "В зале", ToGo = "С собой", DrawerOpen = "Открыть ящик", DrawerTitle = "Открыть денежный ящик",
        DrawerHint = "Открытие без продажи записывается с причиной.", DrawerReason = "Причина", ReasonChange = "Размен",
        ReasonCashCheck = "Проверка кассы", ReasonMistake = "Ошибка", ReasonOther = "Другое", DrawerComment = "Комментарий",
        DrawerCommentRequired = "Напишите, зачем открывается ящик.", DrawerConfirm = "Открыть", DrawerOpened = "Ящик открыт",
        DrawerFailed = "Ящик не открылся.", NeedBridge = "Ящик открывается через мост, а он не подключён.", ItemInfo = "О товаре",
        ItemInfoPickHint = "Нажмите на товар, чтобы увидеть его карточку.", ItemInfoCancel = "Готово", PriceCheck = "Узнать цену",
        PriceTitle = "Узнать цену", PriceIntro = "Найдите цену товара, не добавляя его.", PricePlaceholder = "Название или код",
        PriceClose = "Закрыть", PriceNotAdded = "В чек ничего не добавляется.", PriceNotFound = "По запросу «{q}» ничего не найдено.",
        PriceMore = "Показаны первые {n}; уточните запрос.", PriceStopped = "В стоп-листе", Lock = "Блокировка",
        LockTitle = "Касса заблокирована", LockHint = "Введите PIN, чтобы продолжить.", LockSignOut = "Выйти",
        LockSignOutHint = "Выход этой кассы из аккаунта.", LockedBy = "Заблокировал(а) {who}", CreditHas = "На счету {amount}",
        CreditHasTip = "У клиента есть деньги на счету.", CreditOwed = "Долг {amount}", CreditOwedTip = "У клиента неоплаченный долг.",
        CreditZero = "Баланс 0", CreditZeroTip = "Баланс клиента нулевой.", CreditStale = "Баланс неизвестен",
        CreditStaleTip = "Баланс не прочитан; нажмите, чтобы повторить.", CreditLoading = "Баланс…", CreditCheckedAt = "(на {date})",
    };
}
