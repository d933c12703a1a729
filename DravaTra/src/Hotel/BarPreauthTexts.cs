/*
 * English and Russian wording for the card hold screens, one init-only property per message.
 * English is the set of property defaults, and the Russian instance is built over those defaults.
 * ForLocale returns one of the two shared instances, chosen by the language part of a locale tag.
 * Braced placeholders stay in the text for the caller to fill, so every Russian string must keep
 * the same placeholder names as its English one.
 */
namespace DravaTra.Hotel;

/// <summary>The card hold (pre-authorisation) wording: English by default and Russian. Placeholders in braces.</summary>
public sealed class BarPreauthTexts
{
    public string Command { get; init; } = "Card hold";
    public string Title { get; init; } = "Hold on a card";
    public string Intro { get; init; } = "Hold an amount on the guest's card; the bill is paid from it later.";
    public string AmountLabel { get; init; } = "Amount to hold";
    public string AmountHint { get; init; } = "The amount is reserved, not taken";
    public string Place { get; init; } = "Hold";
    public string Placing { get; init; } = "Holding…";
    /// <summary>{terminal}</summary>
    public string TapCard { get; init; } = "Ask the guest to present the card on {terminal}";
    public string Checking { get; init; } = "Checking the terminal…";
    /// <summary>
    /// BarPreauth.ReadPendingHold returns the location's oldest journaled hold. A hold found there
    /// is resumed by asking the terminal, never placed again, and this line is the wording for that
    /// check.
    /// </summary>
    public string PendingFound { get; init; } = "An interrupted hold is being checked…";
    /// <summary>{amount}, {card}</summary>
    public string Held { get; init; } = "{amount} held on {card}";
    /// <summary>{amount}, {card}</summary>
    public string ActiveHold { get; init; } = "{amount} is held on {card}";
    public string ActiveHoldHint { get; init; } = "The hold pays the bill when the folio is settled";
    /// <summary>{hours}</summary>
    public string Stale { get; init; } = "The hold is {hours} h old — the bank may release it soon";
    public string Release { get; init; } = "Release the hold";
    public string ReleaseConfirmTitle { get; init; } = "Release the hold?";
    /// <summary>{amount}</summary>
    public string ReleaseConfirm { get; init; } = "{amount} goes back to the guest's card";
    public string Released { get; init; } = "The hold was released";
    public string ReleaseFailed { get; init; } = "The hold was not released:";
    public string Declined { get; init; } = "The terminal declined the hold";
    /// <summary>
    /// When the terminal neither confirms nor denies a hold, BarPreauth keeps its journal record so
    /// a later check can resume it. Placing a second hold instead could hold the guest's card
    /// twice.
    /// </summary>
    public string Unknown { get; init; } = "The terminal did not confirm the hold — check it before holding again";
    public string Unsupported { get; init; } = "This terminal cannot hold amounts";
    /// <summary>
    /// BarPreauth.OffReason checks for a folio before a terminal. With neither present, the cashier
    /// sees NoFolio, not this text.
    /// </summary>
    public string NoTerminal { get; init; } = "No card terminal on this register";
    public string NoFolio { get; init; } = "Open a room or tab bill first";
    public string SaveFailed { get; init; } = "The hold is on the card but was not saved on the bill:";
    public string CheckAgain { get; init; } = "Check again";
    public string Close { get; init; } = "Close";
    /// <summary>{hold}</summary>
    public string SettleBadge { get; init; } = "A card hold of {hold} pays first";
    /// <summary>{amount}, {hold}</summary>
    public string SettleExceeds { get; init; } = "{amount} is due but the card hold covers only {hold}";
    public string SettleCaptureRefused { get; init; } = "The terminal refused to take the hold:";
    public string SettleCaptureUnknown { get; init; } = "The terminal did not confirm taking the hold — check the terminal";
    public string SettleCaptureUnavailable { get; init; } = "The card hold cannot be taken now";
    /// <summary>{amount}</summary>
    public string SettleCaptured { get; init; } = "{amount} taken from the card hold";
    public string SettleReleased { get; init; } = "The rest of the hold was released";
    public string SettleReleaseFailed { get; init; } = "The rest of the hold was not released:";

    private static readonly BarPreauthTexts En = new();

    /// <summary>
    /// Sets every property. A property missing from this initializer would keep its English
    /// default.
    /// </summary>
    private static readonly BarPreauthTexts Ru = new()
    {
        Command = "Холд на карте", Title = "Холд на карте", Intro = "Заблокируйте сумму на карте гостя; счёт оплатится из неё позже.",
        AmountLabel = "Сумма холда", AmountHint = "Сумма блокируется, а не списывается", Place = "Поставить холд", Placing = "Ставим холд…",
        TapCard = "Попросите гостя приложить карту к {terminal}", Checking = "Проверяем терминал…",
        PendingFound = "Проверяем прерванный холд…", Held = "{amount} заблокировано на {card}", ActiveHold = "На {card} заблокировано {amount}",
        ActiveHoldHint = "Холд оплатит счёт при расчёте", Stale = "Холду {hours} ч — банк может скоро его снять",
        Release = "Снять холд", ReleaseConfirmTitle = "Снять холд?", ReleaseConfirm = "{amount} вернётся на карту гостя",
        Released = "Холд снят", ReleaseFailed = "Холд не снят:", Declined = "Терминал отклонил холд",
        Unknown = "Терминал не подтвердил холд — проверьте его, прежде чем ставить снова", Unsupported = "Этот терминал не умеет ставить холд",
        NoTerminal = "На кассе нет терминала", NoFolio = "Сначала откройте счёт номера или бара",
        SaveFailed = "Холд стоит на карте, но не сохранён в счёте:", CheckAgain = "Проверить снова", Close = "Закрыть",
        SettleBadge = "Сначала оплатит холд на карте на {hold}", SettleExceeds = "К оплате {amount}, а холд покрывает только {hold}",
        SettleCaptureRefused = "Терминал отказал в списании холда:", SettleCaptureUnknown = "Терминал не подтвердил списание холда — проверьте терминал",
        SettleCaptureUnavailable = "Холд сейчас не списать", SettleCaptured = "Из холда списано {amount}",
        SettleReleased = "Остаток холда снят", SettleReleaseFailed = "Остаток холда не снят:",
    };

    /// <summary>
    /// Takes the part before the first '-' or '_' and compares it to "ru" ignoring case. For
    /// example, "ru-RU" and "RU_ru" give Russian, while "russian", "" and any other value give
    /// English. Null is read as "en", so it also gives English.
    /// </summary>
    public static BarPreauthTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].Equals("ru", StringComparison.OrdinalIgnoreCase) ? Ru : En;
}
