/*
 * Supplies the captions of the ticket's pay dock and bill QR in English or Russian, and For picks
 * one of the two sets from a locale through GarvoraLanguage.Key.
 */
using Garvora.UI.Localization;

namespace Garvora.Orders.Hall;

/// <summary>Texts of the ticket's pay dock and its bill QR. English by default; Russian built in.</summary>
public sealed record PosTicketDockTexts
{
    public string PayMore { get; init; } = "More ways to pay";
    public string PayCard { get; init; } = "Card";
    public string BillQr { get; init; } = "Bill QR";
    public string QrTitle { get; init; } = "Bill QR code";
    public string QrHint { get; init; } = "The guest scans the code to open the bill and pay from the phone.";
    public string QrDone { get; init; } = "Done";
    public string TablePick { get; init; } = "Table";

    public static PosTicketDockTexts Ru { get; } = new()
    {
        PayMore = "Другие способы оплаты", PayCard = "Картой", BillQr = "QR счёта", QrTitle = "QR-код счёта",
        QrHint = "Гость сканирует код, открывает счёт и платит с телефона.", QrDone = "Готово", TablePick = "Стол",
    };

    /// <summary>
    /// Every key other than ru gets a new English instance, while all Russian callers share the one
    /// static Ru record.
    /// </summary>
    public static PosTicketDockTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : new();
}
