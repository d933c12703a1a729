/*
 * Holds the wording for saving the open bill before a command runs and for why a command is off,
 * as an immutable record whose properties default to English. For picks the built-in Russian
 * instance when the language key is "ru", and Why turns a PosCommandWhyKind into one of these
 * texts.
 */
using Garvora.UI.Localization;

namespace Garvora.Orders.Live;

/// <summary>Texts of saving the open bill before a command runs, and of why a command is off. English by default; Russian built in.</summary>
public sealed record PosBillAutoSaveTexts
{
    public string Saving { get; init; } = "Saving the bill…";
    public string SaveFailed { get; init; } = "The bill was not saved";
    public string Queued { get; init; } = "The bill is saved on this register and will be sent when the connection is back.";
    public string NoLines { get; init; } = "Add items to the bill first.";
    public string ShiftClosed { get; init; } = "Open a cash shift first.";
    public string WriteoffBlocked { get; init; } = "Close the open order first.";
    public string NoQrProviders { get; init; } = "No QR payment is set up for this location.";
    /// <summary>
    /// Why also falls back to this text for None and WriteoffEmpty, which have no text of their
    /// own.
    /// </summary>
    public string Unavailable { get; init; } = "Not available right now.";

    /// <summary>
    /// Built once and shared by every caller; its properties are init-only, so changed wording
    /// needs a with-expression copy.
    /// </summary>
    public static PosBillAutoSaveTexts Ru { get; } = new()
    {
        Saving = "Сохраняем счёт…", SaveFailed = "Счёт не сохранён",
        Queued = "Счёт сохранён на кассе и уйдёт, когда появится связь.", NoLines = "Сначала добавьте позиции в счёт.",
        ShiftClosed = "Сначала откройте кассовую смену.", WriteoffBlocked = "Сначала закройте открытый заказ.",
        NoQrProviders = "Для точки не настроена оплата по QR.", Unavailable = "Сейчас недоступно.",
    };

    /// <summary>
    /// Any key other than "ru" gets a new English instance on each call.
    /// </summary>
    public static PosBillAutoSaveTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : new();

    /// <summary>The reason a command is off, in words.</summary>
    public string Why(PosCommandWhyKind kind) => kind switch
    {
        PosCommandWhyKind.ShiftClosed => ShiftClosed,
        PosCommandWhyKind.WriteoffBlocked => WriteoffBlocked,
        PosCommandWhyKind.NoQrProviders => NoQrProviders,
        _ => Unavailable,
    };
}
