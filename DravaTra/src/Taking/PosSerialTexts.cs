/*
 * Holds the wording for capturing a serial number or IMEI on ticket lines: the command and its
 * blocked states, the entry dialog, tags on the line, toasts, the sold-number warning and the
 * validation errors. Serial and IMEI variants sit side by side for titles, labels and tags,
 * matching the two kinds in PosSerialTracking. Templates use {n}, {number} and {date} and are
 * filled through Fill. The Russian set replaces the English defaults when the language key is ru.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of serial number and IMEI capture on ticket lines.</summary>
public sealed record PosSerialTexts
{
    public string Command { get; init; } = "Serial number";
    public string BlockedNone { get; init; } = "No line on the ticket tracks serial numbers.";
    /// <summary>
    /// This is shown for a line that has already been sent. PosSentLineMark.Locked marks such
    /// lines, whose quantity and removal go through a void.
    /// </summary>
    public string BlockedLocked { get; init; } = "The line is already sent; its serial cannot change here.";
    public string TitleSerial { get; init; } = "Serial number";
    public string TitleImei { get; init; } = "IMEI";
    public string LabelSerial { get; init; } = "Serial number";
    public string LabelImei { get; init; } = "IMEI (15 digits)";
    public string Intro { get; init; } = "Scan or type the number from the item.";
    public string RequiredNote { get; init; } = "A serial number is required for this item.";
    public string MissingNote { get; init; } = "No serial number yet";
    /// <summary>{n} is the line's quantity.</summary>
    public string SplitHint { get; init; } = "The line has {n} pieces: this number goes to one, the rest stay on their own line.";
    /// <summary>{n} is the warranty in months.</summary>
    public string WarrantyMonths { get; init; } = "warranty {n} mo.";
    /// <summary>
    /// In the tags, {number} is the captured serial or IMEI itself.
    /// </summary>
    public string TagSerial { get; init; } = "S/N {number}";
    public string TagImei { get; init; } = "IMEI {number}";
    public string Save { get; init; } = "Save";
    public string Skip { get; init; } = "Later";
    public string Clear { get; init; } = "Remove number";
    public string Close { get; init; } = "Close";
    public string Checking { get; init; } = "Checking the number…";
    /// <summary>{number} is the serial.</summary>
    public string SavedToast { get; init; } = "Serial {number} saved";
    public string ClearedToast { get; init; } = "Serial number removed";
    /// <summary>{number} is the receipt number, {date} its time.</summary>
    public string WarnSold { get; init; } = "This number was already sold on receipt {number} ({date}).";
    /// <summary>
    /// Unlike the tags and SavedToast, the {number} in WarnSold is the earlier receipt's number,
    /// not the serial. This button lets the save go ahead despite that warning.
    /// </summary>
    public string ConfirmSold { get; init; } = "Save anyway";
    public string NeedsNetwork { get; init; } = "The sold-number check needs the network; the number is saved unchecked.";
    public string CompGone { get; init; } = "The line is no longer on the ticket.";
    public string ErrEmpty { get; init; } = "Type the number.";
    public string ErrTooLong { get; init; } = "The number is too long.";
    /// <summary>
    /// The IMEI errors separate a wrong shape (not 15 digits) from a failed check digit. An IMEI's
    /// last digit is a Luhn check digit over the first 14.
    /// </summary>
    public string ErrImeiFormat { get; init; } = "An IMEI has 15 digits.";
    public string ErrImeiChecksum { get; init; } = "The IMEI check digit does not match.";
    /// <summary>
    /// This covers a duplicate number within one ticket, separate from numbers already sold on
    /// earlier receipts.
    /// </summary>
    public string ErrInTicket { get; init; } = "This number is already on another line of the ticket.";

    /// <summary>
    /// Delegates to MoneyTexts.Fill, so these templates are filled the same way as the money texts,
    /// with the key given without braces.
    /// </summary>
    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    public static PosSerialTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosSerialTexts En = new();

    private static readonly PosSerialTexts Ru = new()
    {
        Command = "Серийный номер", BlockedNone = "В чеке нет позиций с учётом серийных номеров.",
        BlockedLocked = "Позиция уже отправлена; её номер здесь не меняется.", TitleSerial = "Серийный номер", TitleImei = "IMEI",
        LabelSerial = "Серийный номер", LabelImei = "IMEI (15 цифр)", Intro = "Отсканируйте или введите номер с товара.",
        RequiredNote = "Для этого товара нужен серийный номер.", MissingNote = "Номер ещё не введён",
        SplitHint = "В позиции {n} шт.: номер получит одна, остальные останутся отдельной строкой.", WarrantyMonths = "гарантия {n} мес.",
        TagSerial = "S/N {number}", TagImei = "IMEI {number}", Save = "Сохранить", Skip = "Позже", Clear = "Убрать номер", Close = "Закрыть",
        Checking = "Проверяем номер…", SavedToast = "Номер {number} сохранён", ClearedToast = "Серийный номер убран",
        WarnSold = "Этот номер уже продан по чеку {number} ({date}).", ConfirmSold = "Всё равно сохранить",
        NeedsNetwork = "Проверка проданных номеров требует сети; номер сохранён без проверки.", CompGone = "Позиции уже нет в чеке.",
        ErrEmpty = "Введите номер.", ErrTooLong = "Номер слишком длинный.", ErrImeiFormat = "IMEI состоит из 15 цифр.",
        ErrImeiChecksum = "Контрольная цифра IMEI не сходится.", ErrInTicket = "Этот номер уже есть в другой позиции чека.",
    };
}
