/*
 * Holds the network-return screen's texts as an init-only record with English defaults and a
 * Russian instance. ForLocale chooses between them, and two instance helpers fill the per-location
 * and history templates through MoneyTexts.Fill. No shared English instance exists, so each
 * non-Russian ForLocale call builds a new default record, while Russian callers share one. The
 * error texts are picked by PosNetworkReturn.LookupErrorText and BlockText, so what each one means
 * is fixed by those mappings.
 */
namespace DravaTra.Money.NetworkReturn;

/// <summary>Texts of the network return (a sale from another location). English by default; Russian built in.</summary>
public sealed record PosNetworkReturnTexts
{
    public string Title { get; init; } = "Return from another location";
    public string Command { get; init; } = "Network return";
    public string CommandOff { get; init; } = "Network returns are off for this location.";
    public string Intro { get; init; } = "Find the receipt by its number, order number or card's last four.";
    public string Search { get; init; } = "Search";
    public string Searching { get; init; } = "Searching…";
    public string NothingFound { get; init; } = "Nothing found.";
    /// <summary>
    /// Partial takes a {count} placeholder and Truncated takes none; they correspond to the Failed
    /// list and the Truncated flag of NetworkLookupResult.
    /// </summary>
    public string Partial { get; init; } = "{count} locations did not answer — the list may be incomplete.";
    public string Truncated { get; init; } = "Too many matches — refine the search.";
    public string WhereLabel { get; init; } = "Where";
    public string WhereAll { get; init; } = "All locations";
    public string UnknownLocation { get; init; } = "Unknown location";
    /// <summary>
    /// ReceiptOf has two placeholders, {number} and {name}; the one-key Fill below replaces only
    /// one, so filling both needs two calls or MoneyTexts.Fill with both pairs.
    /// </summary>
    public string ReceiptOf { get; init; } = "Receipt #{number} · {name}";
    /// <summary>
    /// NetworkMatch.Refunded sums the absolute refund totals rounded to two decimals, so refunds of
    /// -12.50 and -7.25 show as 19.75.
    /// </summary>
    public string RefundedSoFar { get; init; } = "refunded {amount}";
    public string FullyRefunded { get; init; } = "fully refunded";
    public string Refund { get; init; } = "Refund";
    public string Exchange { get; init; } = "Exchange";
    public string OriginNote { get; init; } = "Sold at {name}";
    public string OriginRules { get; init; } = "Money is paid back here; the sale's location sees the refund.";
    public string BlockNetwork { get; init; } = "Gift cards and memberships are refunded only where they were sold.";
    /// <summary>
    /// BlockText returns this for any reason other than "offline", which covers the "currency"
    /// reason of PosNetworkReturn.Block.
    /// </summary>
    public string BlockCurrency { get; init; } = "The sale was in another currency; refund it where it was sold.";
    /// <summary>
    /// Serves both the Unreachable lookup error (and any enum value without its own arm in
    /// LookupErrorText) and the "offline" block reason.
    /// </summary>
    public string ErrUnreachable { get; init; } = "No connection — the search needs the server.";
    /// <summary>
    /// LookupErrorText maps UNAVAILABLE to this text and NO_TARGET_SCOPE to ErrNoScope.
    /// </summary>
    public string ErrUnavailable { get; init; } = "The other locations are not answering now.";
    public string ErrNoScope { get; init; } = "This account may not search other locations.";
    public string Close { get; init; } = "Close";
    /// <summary>
    /// NotFoundAt and HistoryUnavailableOf are the templates behind the NotFound and
    /// HistoryUnavailable helpers, filled under "name" and "detail".
    /// </summary>
    public string NotFoundAt { get; init; } = "Nothing found at {name}.";
    public string HistoryUnavailableOf { get; init; } = "The sale's history could not be checked: {detail}";
    public string StatusIncome { get; init; } = "goods received";
    public string StatusConsumed { get; init; } = "goods written off";
    public string ConsumedHint { get; init; } = "The goods of this sale are written off; it cannot be returned here.";
    public string PreviewTitle { get; init; } = "Attachments";

    /// <summary>
    /// Any property left out of this initializer keeps its English default.
    /// </summary>
    public static PosNetworkReturnTexts Ru { get; } = new()
    {
        Title = "Возврат из другой точки", Command = "Возврат по сети", CommandOff = "Возвраты по сети в этой точке выключены.",
        Intro = "Найдите чек по номеру чека, заказа или последним цифрам карты.", Search = "Найти", Searching = "Поиск…",
        NothingFound = "Ничего не найдено.", Partial = "Не ответили точки: {count} — список может быть неполным.",
        Truncated = "Слишком много совпадений — уточните запрос.", WhereLabel = "Где", WhereAll = "Все точки",
        UnknownLocation = "Неизвестная точка", ReceiptOf = "Чек №{number} · {name}", RefundedSoFar = "возвращено {amount}",
        FullyRefunded = "возвращён полностью", Refund = "Возврат", Exchange = "Обмен", OriginNote = "Продан в точке {name}",
        OriginRules = "Деньги возвращаются здесь; точка продажи видит возврат.",
        BlockNetwork = "Сертификаты и абонементы возвращаются только там, где проданы.",
        BlockCurrency = "Продажа была в другой валюте; вернуть её можно там, где она сделана.",
        ErrUnreachable = "Нет связи — поиск требует сервера.", ErrUnavailable = "Другие точки сейчас не отвечают.",
        ErrNoScope = "Этому аккаунту нельзя искать в других точках.", Close = "Закрыть", NotFoundAt = "В точке {name} ничего не найдено.",
        HistoryUnavailableOf = "Историю продажи проверить не удалось: {detail}", StatusIncome = "товар оприходован",
        StatusConsumed = "товар списан", ConsumedHint = "Товар этой продажи списан; вернуть её здесь нельзя.", PreviewTitle = "Вложения",
    };
    /// <summary>
    /// Non-Russian locales get a fresh default record on each call; it compares equal to any other
    /// default instance because record equality is by value.
    /// </summary>
    public static PosNetworkReturnTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    /// <summary>
    /// Forwards one key to MoneyTexts.Fill, which replaces every ordinal occurrence of "{key}" and
    /// leaves the template unchanged when the key is absent.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>Nothing was found at the location <paramref name="name"/>.</summary>
    public string NotFound(string name) => Fill(NotFoundAt, "name", name);

    /// <summary>The sale's history could not be compared; <paramref name="detail"/> says why.</summary>
    public string HistoryUnavailable(string detail) => Fill(HistoryUnavailableOf, "detail", detail);
}
