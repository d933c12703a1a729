/*
 * Holds the pay-option captions with English defaults and a Russian set, and picks one per locale
 * through ForLocale. Callers get either the shared Ru instance or a fresh instance with the
 * defaults. Brace placeholders such as {amount} or {code} are filled through Fill. Every property
 * is init-only, so a different wording is made with a with-expression rather than by changing Ru.
 */
namespace DravaTra.Money;

/// <summary>Texts of the payment sheet's pay options (tender shortcuts, foreign cash, donation round-up, cash rounding) and their paper lines.</summary>
public sealed record PayOptionsTexts
{
    public string TenderSection { get; init; } = "Tendered";
    public string TenderLabel { get; init; } = "Tendered";
    public string TenderLeft { get; init; } = "Left to pay";
    public string TenderConfigure { get; init; } = "Set up";
    public string TenderEmpty { get; init; } = "No quick amounts set for this location.";
    public string FxSection { get; init; } = "Foreign cash";
    public string FxConfigure { get; init; } = "Set up currencies";
    public string FxEmpty { get; init; } = "No foreign currencies accepted here.";
    /// <summary>
    /// Four placeholders, {code}, {rate}, {local} and {date}; the Ru text uses the same keys, so
    /// one Fill call with all four serves both locales.
    /// </summary>
    public string FxRateLine { get; init; } = "1 {code} = {rate} {local} · {date}";
    public string FxRateStale { get; init; } = "The rate is old — check it before taking cash.";
    public string FxOfflineRate { get; init; } = "Offline: the last known rate is used.";
    public string FxReceived { get; init; } = "Received, {code}";
    public string FxDue { get; init; } = "Due in {code}";
    public string FxExact { get; init; } = "Exact";
    public string FxEquivalent { get; init; } = "Equivalent";
    public string FxShort { get; init; } = "Short by {amount}";
    public string FxChange { get; init; } = "Change in {local}";
    public string DonateButton { get; init; } = "Round up for charity";
    public string DonateConfigure { get; init; } = "Set up fund";
    public string DonateNoFund { get; init; } = "No donation fund is set up.";
    public string DonateNone { get; init; } = "No round-up";
    /// <summary>
    /// Takes both {amount} and {fund}; the Ru text keeps both keys.
    /// </summary>
    public string DonateTail { get; init; } = "+{amount} to {fund}";
    public string RoundingLine { get; init; } = "Cash rounding {amount}";
    public string RoundingDownOnly { get; init; } = "rounded down only";
    public string PaperReceiptRounding { get; init; } = "Rounding";
    public string PaperReceiptDonation { get; init; } = "Donation";
    public string PaperReportRounding { get; init; } = "Cash rounding";
    public string PaperReportDonations { get; init; } = "Donations";
    public string PaperReportDonationsNote { get; init; } = "Donations are collected for the fund and are not revenue.";

    /// <summary>
    /// One shared instance with every property set here; a property added later without an entry
    /// here shows its English default to Russian users.
    /// </summary>
    public static PayOptionsTexts Ru { get; } = new()
    {
        TenderSection = "Получено", TenderLabel = "Получено", TenderLeft = "Осталось оплатить", TenderConfigure = "Настроить",
        TenderEmpty = "Быстрые суммы для точки не заданы.", FxSection = "Валюта", FxConfigure = "Настроить валюты",
        FxEmpty = "Иностранная валюта здесь не принимается.", FxRateLine = "1 {code} = {rate} {local} · {date}",
        FxRateStale = "Курс устарел — проверьте его перед приёмом.", FxOfflineRate = "Нет связи: взят последний известный курс.",
        FxReceived = "Получено, {code}", FxDue = "К оплате в {code}", FxExact = "Без сдачи", FxEquivalent = "В пересчёте",
        FxShort = "Не хватает {amount}", FxChange = "Сдача в {local}", DonateButton = "Округлить на благотворительность",
        DonateConfigure = "Настроить фонд", DonateNoFund = "Фонд пожертвований не настроен.", DonateNone = "Без округления",
        DonateTail = "+{amount} в {fund}", RoundingLine = "Округление наличных {amount}", RoundingDownOnly = "только вниз",
        PaperReceiptRounding = "Округление", PaperReceiptDonation = "Пожертвование", PaperReportRounding = "Округление наличных",
        PaperReportDonations = "Пожертвования", PaperReportDonationsNote = "Пожертвования собраны для фонда и не являются выручкой.",
    };

    /// <summary>
    /// Any locale that MoneyTexts.IsRu does not accept gets a new instance with the English
    /// defaults on each call, while Russian locales share Ru.
    /// </summary>
    public static PayOptionsTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    /// <summary>
    /// Only forwards the template and key-value pairs to MoneyTexts.Fill, the same call
    /// PaymentAdjustDebtView uses for its captions.
    /// </summary>
    public static string Fill(string template, params (string Key, string Value)[] values) => MoneyTexts.Fill(template, values);
}
