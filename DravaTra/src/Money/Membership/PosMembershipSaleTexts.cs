/*
 * Holds every text of the membership sale screen as an immutable record whose init properties
 * default to English, with a Russian instance built by overriding properties in an object
 * initializer. ForLocale returns one of the two shared instances. Placeholders in braces such as
 * {n}, {amount}, {pct} and {plan} are replaced later by MoneyTexts.Fill with an ordinal match, so
 * a translation must keep each placeholder name exactly as written or the braces stay in the shown
 * text.
 */
namespace DravaTra.Money.Membership;

/// <summary>Texts of the membership sale. English by default; Russian built in.</summary>
public sealed record PosMembershipSaleTexts
{
    public string MenuAction { get; init; } = "Sell membership";
    public string Title { get; init; } = "Membership";
    public string Loading { get; init; } = "Loading plans…";
    public string NoPlans { get; init; } = "No membership plans.";
    public string NoPlansHint { get; init; } = "Plans are set up in the back office.";
    public string PlansLoadError { get; init; } = "The plans could not be loaded.";
    public string PlanLabel { get; init; } = "Plan";
    /// <summary>
    /// PosMembershipSale.PlanMeta fills {n} with an invariant-culture count and adds these only
    /// when the count is above zero, so a plan with 10 visits and 30 days reads "10 visits · 30
    /// days".
    /// </summary>
    public string PlanVisits { get; init; } = "{n} visits";
    public string PlanDays { get; init; } = "{n} days";
    /// <summary>
    /// PlanMeta fills {amount} with the price in major units divided by the visits, rounded to two
    /// decimals and formatted by the caller's money function: 150000 minor over 10 visits gives
    /// 1500 / 10 = 150.
    /// </summary>
    public string PlanPerVisit { get; init; } = "{amount} a visit";
    public string PriceLabel { get; init; } = "Price";
    /// <summary>
    /// The % sign follows {pct} here, so the number filled in should carry none, as
    /// PosMembershipSale.PercentLabel gives ("12.5"); DiscountPercent yields 25 for a list price of
    /// 2000 and a price of 1500.
    /// </summary>
    public string Discount { get; init; } = "Discount {pct}%";
    public string DiscountNote { get; init; } = "Discount {pct}% off {amount}";
    public string GuestLabel { get; init; } = "Guest";
    public string NamePlaceholder { get; init; } = "Name";
    public string PhonePlaceholder { get; init; } = "Phone";
    public string GuestRequired { get; init; } = "Enter the guest's name or phone.";
    public string TenderLabel { get; init; } = "Payment";
    public string PayCash { get; init; } = "Cash";
    public string PayCard { get; init; } = "Card";
    public string PaySplit { get; init; } = "Cash + card";
    public string SplitCashLabel { get; init; } = "Cash part";
    public string SplitCardRest { get; init; } = "By card: {amount}";
    /// <summary>
    /// States the same rule PosMembershipSale.Split enforces for a split tender: the cash part must
    /// lie strictly between zero and the price, so 0 or the full price returns null.
    /// </summary>
    public string SplitInvalid { get; init; } = "The cash part must be more than zero and less than the price.";
    public string LiabilityHint { get; init; } = "A membership is a prepaid service: it is owed to the guest until used.";
    public string Confirm { get; init; } = "Sell for {amount}";
    public string Cancel { get; init; } = "Cancel";
    public string Issued { get; init; } = "The membership is issued.";
    public string IssuedToast { get; init; } = "Membership sold";
    public string IssueError { get; init; } = "The membership was not issued.";
    /// <summary>
    /// Kept apart from IssueError for the case where a card payment already went through.
    /// </summary>
    public string IssueErrorCharged { get; init; } = "The card was charged but the membership was not issued — refund the card payment or call support.";
    public string CodeLabel { get; init; } = "Membership code";
    public string CodeOnceWarning { get; init; } = "The code is shown only now — give it to the guest.";
    public string Done { get; init; } = "Done";
    /// <summary>
    /// PosMembershipSale.LineName fills this template under the key "plan".
    /// </summary>
    public string ReceiptLine { get; init; } = "Membership: {plan}";

    /// <summary>
    /// A default-constructed record, so every property holds its English initializer; callers share
    /// this one instance and can derive a changed copy with a with-expression.
    /// </summary>
    public static PosMembershipSaleTexts En { get; } = new();

    /// <summary>
    /// Any property left out of this initializer keeps its English default.
    /// </summary>
    public static PosMembershipSaleTexts Ru { get; } = new()
    {
        MenuAction = "Продать абонемент", Title = "Абонемент", Loading = "Загружаем тарифы…", NoPlans = "Тарифов абонементов нет.",
        NoPlansHint = "Тарифы настраиваются в личном кабинете.", PlansLoadError = "Тарифы не загрузились.", PlanLabel = "Тариф",
        PlanVisits = "{n} посещ.", PlanDays = "{n} дн.", PlanPerVisit = "{amount} за посещение", PriceLabel = "Цена",
        Discount = "Скидка {pct}%", DiscountNote = "Скидка {pct}% от {amount}", GuestLabel = "Гость", NamePlaceholder = "Имя",
        PhonePlaceholder = "Телефон", GuestRequired = "Введите имя или телефон гостя.", TenderLabel = "Оплата", PayCash = "Наличные",
        PayCard = "Карта", PaySplit = "Наличные + карта", SplitCashLabel = "Наличными", SplitCardRest = "Картой: {amount}",
        SplitInvalid = "Наличная часть — больше нуля и меньше цены.",
        LiabilityHint = "Абонемент — предоплаченная услуга: до использования он остаётся долгом перед гостем.",
        Confirm = "Продать за {amount}", Cancel = "Отмена", Issued = "Абонемент выпущен.", IssuedToast = "Абонемент продан",
        IssueError = "Абонемент не выпущен.", IssueErrorCharged = "Оплата по карте прошла, но абонемент не выпущен — верните оплату или обратитесь в поддержку.",
        CodeLabel = "Код абонемента", CodeOnceWarning = "Код показывается только сейчас — передайте его гостю.", Done = "Готово",
        ReceiptLine = "Абонемент: {plan}",
    };

    /// <summary>
    /// IsRu checks for a case-insensitive "ru" prefix, so "ru" and "ru-RU" pick Russian, while
    /// null, empty or any other locale falls back to En.
    /// </summary>
    public static PosMembershipSaleTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
