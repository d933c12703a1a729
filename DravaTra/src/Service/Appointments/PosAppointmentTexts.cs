/*
 * Holds the appointment-checkout and visit-booking wording as init-only properties with English
 * defaults; ForLocale returns the shared Russian table when the language key is "ru" and the
 * English one otherwise.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.Appointments;

/// <summary>Wording of appointment checkout and booking a visit.</summary>
public sealed record PosAppointmentTexts
{
    public string BookVisit { get; init; } = "Book a visit";
    public string BookVisitNone { get; init; } = "Booking is not set up at this location";
    public string VisitLoadError { get; init; } = "Could not open the visit";
    public string VisitNotBillable { get; init; } = "This visit has nothing to pay";
    public string VisitAlreadyPaid { get; init; } = "This visit is already paid";
    public string DepositLine { get; init; } = "Deposit";
    /// <summary>
    /// CheckoutHint is a lower-case fragment rather than a full sentence, in both tables.
    /// </summary>
    public string CheckoutHint { get; init; } = "the deposit is taken on the web page";

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosAppointmentTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// A default instance, so every property keeps its English initializer.
    /// </summary>
    private static readonly PosAppointmentTexts En = new();

    /// <summary>
    /// Sets all seven properties in Russian; any left out would show its English default.
    /// </summary>
    private static readonly PosAppointmentTexts Ru = new()
    {
        BookVisit = "Записать на визит", BookVisitNone = "Запись на этой точке не настроена",
        VisitLoadError = "Не удалось открыть визит", VisitNotBillable = "По этому визиту нечего оплачивать",
        VisitAlreadyPaid = "Визит уже оплачен", DepositLine = "Предоплата", CheckoutHint = "предоплата принимается на веб-странице",
    };
}
