/*
 * Holds the birthday gift's wording as init-only texts with English defaults, plus a Russian set
 * and ForLocale to pick between the two shared instances. PosBirthdayGift reads these texts:
 * BlockText maps each block to a Block text, RefusalText picks a Refusal text, and GiftText,
 * WhenText and ChipLabel build captions. Placeholders such as {gift}, {when}, {item}, {days} and
 * {percent} are filled by Fill, so the GiftPercent and When texts end up inside ConfirmBody and
 * the chip captions.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the birthday gift: giving it, removing it, and a gift already used this year.</summary>
public sealed record PosBirthdayTexts
{
    public string ConfirmTitle { get; init; } = "Birthday gift";
    /// <summary>{gift} is what is given, {when} how far the birthday is.</summary>
    public string ConfirmBody { get; init; } = "Give {gift} for the birthday {when}?";
    public string ConfirmOk { get; init; } = "Give the gift";
    public string DiscountReason { get; init; } = "Birthday gift";
    public string Applied { get; init; } = "Birthday gift applied";
    public string AlreadyGiven { get; init; } = "The birthday gift was already given this year.";
    public string Failed { get; init; } = "The birthday gift could not be applied.";
    public string RemoveTitle { get; init; } = "Remove the birthday gift?";
    public string RemoveBody { get; init; } = "The discount comes off the ticket and the gift can be given again.";
    public string RemoveOk { get; init; } = "Remove";
    public string Removed { get; init; } = "Birthday gift removed";
    public string UsedTitle { get; init; } = "Gift already used";
    /// <summary>{date} when, {who} by whom.</summary>
    public string UsedBody { get; init; } = "The gift was used on {date} by {who}.";
    public string UsedBodyNoWho { get; init; } = "The gift was used on {date}.";
    public string UsedRelease { get; init; } = "Release the gift";
    public string UsedReleaseBody { get; init; } = "Releasing lets the guest get the gift again this year.";
    /// <summary>
    /// BlockText returns one of these five for each block except None, which gets null instead of a
    /// text.
    /// </summary>
    public string BlockClosed { get; init; } = "The order is closed or being sent.";
    public string BlockNoCustomer { get; init; } = "Attach the guest first.";
    public string BlockDiscount { get; init; } = "The bill already has a discount.";
    public string BlockCoupon { get; init; } = "A coupon is on the bill.";
    public string BlockGiftLine { get; init; } = "A gift is already on the ticket.";
    /// <summary>{item} is the gift item.</summary>
    public string RefusalNoItem { get; init; } = "Add {item} to the ticket to give it as the gift.";
    /// <summary>
    /// RefusalText fills {item} here too; RefusalNoReward below is its fallback for any other
    /// refusal, None included.
    /// </summary>
    public string RefusalItemDiscounted { get; init; } = "{item} already has a discount.";
    public string RefusalNoLines { get; init; } = "The ticket has nothing to give the gift on.";
    public string RefusalNoReward { get; init; } = "No birthday gift is set up.";
    /// <summary>{percent} is the percent off the bill.</summary>
    public string GiftPercent { get; init; } = "{percent}% off";
    /// <summary>
    /// WhenText uses this for a delta of 0, WhenIn for a positive delta and WhenAgo for a negative
    /// one with its absolute value; a delta of -3 gives "3 days ago".
    /// </summary>
    public string WhenToday { get; init; } = "today";
    /// <summary>{days} is the number of days.</summary>
    public string WhenIn { get; init; } = "in {days} days";
    public string WhenAgo { get; init; } = "{days} days ago";
    /// <summary>{gift} is what is given.</summary>
    public string ChipAvailable { get; init; } = "Birthday: {gift}";
    /// <summary>
    /// ChipApplied also takes {gift}; ChipUsed and ChipRetry take no placeholder.
    /// </summary>
    public string ChipApplied { get; init; } = "Birthday gift: {gift} ✓";
    public string ChipUsed { get; init; } = "Birthday gift used";
    public string ChipRetry { get; init; } = "Birthday: try again";

    /// <summary>
    /// Replaces each "{key}" ordinally, pair by pair in the order given, so a key left out stays in
    /// the text and a value that holds a later key's braces is replaced too; Fill("in {days} days",
    /// ("days", "4")) gives "in 4 days", and with no pairs the template comes back unchanged.
    /// </summary>
    public static string Fill(string template, params (string Key, string Value)[] values) =>
        values.Aggregate(template, (t, v) => t.Replace("{" + v.Key + "}", v.Value, StringComparison.Ordinal));

    /// <summary>
    /// Only the language key "ru" picks Russian; any other locale, null included, gets the English
    /// defaults.
    /// </summary>
    public static PosBirthdayTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosBirthdayTexts En = new();

    /// <summary>
    /// Sets every text, each keeping the placeholders of its English counterpart, so Fill and the
    /// callers work the same in both languages.
    /// </summary>
    private static readonly PosBirthdayTexts Ru = new()
    {
        ConfirmTitle = "Подарок ко дню рождения", ConfirmBody = "Подарить {gift} ко дню рождения {when}?", ConfirmOk = "Подарить",
        DiscountReason = "Подарок ко дню рождения", Applied = "Подарок ко дню рождения применён",
        AlreadyGiven = "Подарок в этом году уже выдан.", Failed = "Не удалось применить подарок.", RemoveTitle = "Убрать подарок?",
        RemoveBody = "Скидка снимется с чека, подарок можно будет выдать снова.", RemoveOk = "Убрать", Removed = "Подарок убран",
        UsedTitle = "Подарок уже использован", UsedBody = "Подарок использован {date}, выдал(а) {who}.", UsedBodyNoWho = "Подарок использован {date}.",
        UsedRelease = "Вернуть подарок", UsedReleaseBody = "Гость снова сможет получить подарок в этом году.",
        BlockClosed = "Заказ закрыт или отправляется.", BlockNoCustomer = "Сначала привяжите гостя.", BlockDiscount = "На чеке уже есть скидка.",
        BlockCoupon = "На чеке купон.", BlockGiftLine = "Подарок уже в чеке.", RefusalNoItem = "Добавьте {item} в чек, чтобы подарить.",
        RefusalItemDiscounted = "На {item} уже есть скидка.", RefusalNoLines = "В чеке нечего дарить.", RefusalNoReward = "Подарок ко дню рождения не настроен.",
        GiftPercent = "скидку {percent}%", WhenToday = "сегодня", WhenIn = "через {days} дн.", WhenAgo = "{days} дн. назад",
        ChipAvailable = "День рождения: {gift}", ChipApplied = "Подарок: {gift} ✓", ChipUsed = "Подарок уже выдан", ChipRetry = "День рождения: повторить",
    };
}
