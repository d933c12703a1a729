/*
 * Holds every user-facing string of training mode as an init-only record, so a screen reads one
 * object and a caller can derive a variant with a with-expression. En is the all-defaults
 * instance; Ru sets each of the twenty properties to its Russian text, and ForLocale picks between
 * the two. Some texts carry braced placeholders that other code replaces, so a translation must
 * keep them unchanged.
 */
using DravaTra.Money;

namespace DravaTra.Service.Training;

/// <summary>Texts of training mode. English by default; Russian built in.</summary>
public sealed record PosTrainingTexts
{
    public string Command { get; init; } = "Training mode";
    public string CommandOn { get; init; } = "Leave training mode";
    public string CommandHint { get; init; } = "Practise sales that go to no journal, register or cloud.";
    public string Banner { get; init; } = "Training mode";
    public string BannerHint { get; init; } = "Sales here are practice: nothing is recorded or fiscalised.";
    /// <summary>
    /// {n} and {sum} are filled by PosTrainingRules.FillSales: with 3 sales and a total of 12.5 the
    /// line reads "Training sales: 3 · " followed by whatever the price formatter makes of 12.5.
    /// </summary>
    public string BannerSales { get; init; } = "Training sales: {n} · {sum}";
    public string BannerBy { get; init; } = "switched on by {who}";
    public string Exit { get; init; } = "Leave training";
    public string EnableTitle { get; init; } = "Switch training mode on?";
    public string EnableBody { get; init; } = "Until it is switched off, sales are practice: they are not recorded, fiscalised or sent to the cloud.";
    public string EnableOk { get; init; } = "Switch on";
    public string DisableTitle { get; init; } = "Leave training mode?";
    /// <summary>
    /// Uses the same {n} and {sum} placeholders as BannerSales, so the same FillSales call serves
    /// both texts.
    /// </summary>
    public string DisableBody { get; init; } = "Training sales: {n} · {sum}. They stay unrecorded; the register goes back to real sales.";
    public string DisableOk { get; init; } = "Leave";
    public string Enabled { get; init; } = "Training mode is on.";
    public string Disabled { get; init; } = "Training mode is off. Sales are real again.";
    /// <summary>
    /// BusyPayment, BlockedOrder and BlockedLines are what PosTrainingRules.BlockerText returns for
    /// the Paying, OpenOrder and TicketLines blockers; OK gets an empty string instead.
    /// </summary>
    public string BusyPayment { get; init; } = "Finish the payment first.";
    public string BlockedOrder { get; init; } = "Close the open order first.";
    public string BlockedLines { get; init; } = "Clear the ticket first.";
    public string SaleNote { get; init; } = "Training sale: not recorded.";

    public static PosTrainingTexts En { get; } = new();

    public static PosTrainingTexts Ru { get; } = new()
    {
        Command = "Режим обучения", CommandOn = "Выйти из обучения", CommandHint = "Учебные продажи не попадают в журналы, кассу и облако.",
        Banner = "Режим обучения", BannerHint = "Продажи учебные: ничего не записывается и не фискализируется.",
        BannerSales = "Учебных продаж: {n} · {sum}", BannerBy = "включил(а) {who}", Exit = "Выйти из обучения",
        EnableTitle = "Включить режим обучения?",
        EnableBody = "Пока он включён, продажи учебные: они не записываются, не пробиваются и не уходят в облако.",
        EnableOk = "Включить", DisableTitle = "Выйти из режима обучения?",
        DisableBody = "Учебных продаж: {n} · {sum}. Они не записываются; касса возвращается к настоящим продажам.",
        DisableOk = "Выйти", Enabled = "Режим обучения включён.", Disabled = "Режим обучения выключен. Продажи снова настоящие.",
        BusyPayment = "Сначала завершите оплату.", BlockedOrder = "Сначала закройте открытый заказ.",
        BlockedLines = "Сначала очистите чек.", SaleNote = "Учебная продажа: не записана.",
    };

    /// <summary>
    /// Any locale for which MoneyTexts.IsRu is false gets the English texts.
    /// </summary>
    public static PosTrainingTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
