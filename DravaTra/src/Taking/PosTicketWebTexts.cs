/*
 * Holds the web-style ticket's wording as init-only properties with English defaults, plus a
 * Russian set that sets its own value for each of them. ForLocale hands out one of the two shared
 * instances by the key GarvoraLanguage.Key gives for the locale; only the key "ru" gets the
 * Russian set. LangName stands apart: it turns a language code into the name shown on the
 * guest-language chip, trying the app's own language list before the .NET culture table.
 */
using System.Globalization;
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the web-style ticket: its header, details, empty state, guest sheet and totals.</summary>
public sealed record PosTicketWebTexts
{
    /// <summary>
    /// The badge is used twice in PosTicketWeb: OrderLabel shows it in the header and Details shows
    /// it on the order row while the bill has no stored number.
    /// </summary>
    public string NewOrderBadge { get; init; } = "New";
    public string NewOrderAction { get; init; } = "New order";
    public string OpenOrders { get; init; } = "Open bills";
    public string OnlineOrders { get; init; } = "Online orders";
    public string PickTable { get; init; } = "Pick a table";
    public string DetailsShow { get; init; } = "Show details";
    public string DetailsHide { get; init; } = "Hide details";
    public string CompositionShow { get; init; } = "Show composition";
    public string CompositionHide { get; init; } = "Hide composition";
    public string EmptyTicket { get; init; } = "The ticket is empty";
    public string EmptyTicketHint { get; init; } = "Tap a dish in the menu to add it.";
    public string GuestModalTitle { get; init; } = "Guests";
    public string GuestModalConfirm { get; init; } = "Done";
    public string GuestLangTitle { get; init; } = "Guest's language";
    public string GuestLangLocationOnly { get; init; } = "Only the location's language is set up.";
    public string Subtotal { get; init; } = "Subtotal";
    public string Total { get; init; } = "Total";
    public string Precheck { get; init; } = "Pre-check";
    /// <summary>
    /// ExtrasLabel uses Notes and Coupon as prefixes, e.g. "Note: no onions · Coupon: SPRING". It
    /// shows the bare word when the note or code is blank.
    /// </summary>
    public string Notes { get; init; } = "Note";
    public string Coupon { get; init; } = "Coupon";
    /// <summary>
    /// The four status words are the captions LineStatus picks for a sent line. A line whose status
    /// maps to none of them gets no caption.
    /// </summary>
    public string StatusPreparing { get; init; } = "Preparing";
    public string StatusReady { get; init; } = "Ready";
    public string StatusServed { get; init; } = "Served";
    public string StatusCancelled { get; init; } = "Cancelled";
    /// <summary>
    /// The Detail labels are the left column of the rows Details builds, in the same order.
    /// </summary>
    public string DetailOrder { get; init; } = "Order";
    public string DetailStatus { get; init; } = "Status";
    public string DetailTable { get; init; } = "Table";
    public string DetailGuests { get; init; } = "Guests";
    public string DetailOpened { get; init; } = "Opened";
    public string DetailTab { get; init; } = "Tab";
    public string DetailCustomer { get; init; } = "Customer";

    /// <summary>A language's own name for the guest-language chip: the UI's name for it, else the culture's native name, else the code.</summary>
    public static string LangName(string? code)
    {
        // A blank or missing code yields an empty name before any lookup, so a missing language
        // leaves an empty chip rather than failing.
        if (string.IsNullOrWhiteSpace(code)) return "";
        // Both sides are compared after GarvoraLanguage.Key, the same key function ForLocale uses,
        // so the app's own names win over the culture table.
        if (GarvoraLanguages.All.FirstOrDefault(l => l.Code == GarvoraLanguage.Key(code)) is { } known) return known.Name;
        // GetCultureInfo throws CultureNotFoundException for an unknown name, and that case falls
        // back to the raw code. A found native name gets its first letter upper-cased with
        // invariant rules, and an empty native name also falls back to the code.
        try { return CultureInfo.GetCultureInfo(code).NativeName is { Length: > 0 } n ? char.ToUpper(n[0], CultureInfo.InvariantCulture) + n[1..] : code; }
        catch (CultureNotFoundException) { return code; }
    }

    /// <summary>
    /// Any locale whose key is not "ru" gets the English set.
    /// </summary>
    public static PosTicketWebTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Default values only. Both sets are records with init-only properties, so the two static
    /// instances can be handed to every caller.
    /// </summary>
    private static readonly PosTicketWebTexts En = new();

    private static readonly PosTicketWebTexts Ru = new()
    {
        NewOrderBadge = "Новый", NewOrderAction = "Новый заказ", OpenOrders = "Открытые счета", OnlineOrders = "Онлайн-заказы",
        PickTable = "Выбрать стол", DetailsShow = "Показать детали", DetailsHide = "Скрыть детали",
        CompositionShow = "Показать состав", CompositionHide = "Скрыть состав", EmptyTicket = "Чек пуст",
        EmptyTicketHint = "Нажмите на блюдо в меню, чтобы добавить его.", GuestModalTitle = "Гости", GuestModalConfirm = "Готово",
        GuestLangTitle = "Язык гостя", GuestLangLocationOnly = "Настроен только язык точки.", Subtotal = "Подытог", Total = "Итого", Precheck = "Пречек",
        Notes = "Комментарий", Coupon = "Купон", StatusPreparing = "Готовится", StatusReady = "Готово", StatusServed = "Подано",
        StatusCancelled = "Отменено", DetailOrder = "Заказ", DetailStatus = "Статус", DetailTable = "Стол", DetailGuests = "Гости",
        DetailOpened = "Открыт", DetailTab = "Имя счёта", DetailCustomer = "Клиент",
    };
}
