/*
 * Holds the wording for a shared terminal: another waiter's bill shown read-only until a PIN
 * unlocks it, and the pre-check question of whole order versus one guest. The record has no Fill
 * of its own, so {waiter} and {n} are replaced by whatever code shows these strings.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of a shared terminal: someone else's bill opened here, and the pre-check question.</summary>
public sealed record PosSharedTerminalTexts
{
    /// <summary>{waiter} is the bill's waiter.</summary>
    public string ForeignView { get; init; } = "{waiter}'s bill — view only";
    public string ForeignPinHint { get; init; } = "A manager or {waiter} unlocks it with a PIN.";
    public string ForeignLead { get; init; } = "{waiter}'s bill";
    public string ForeignUnlock { get; init; } = "Unlock";
    public string AskTitle { get; init; } = "Pre-check";
    public string AskHint { get; init; } = "Print the whole order or one guest's part?";
    public string AskChanges { get; init; } = "The bill has unsent changes; they are saved first.";
    public string AskNone { get; init; } = "Nothing to print yet.";
    /// <summary>
    /// WholeOrder and PrecheckGuest are the two answers to AskHint, and {n} in PrecheckGuest is the
    /// guest number.
    /// </summary>
    public string WholeOrder { get; init; } = "Whole order";
    /// <summary>{n} is the guest.</summary>
    public string PrecheckGuest { get; init; } = "Guest {n}";

    /// <summary>
    /// Any language key other than ru gets the shared English instance.
    /// </summary>
    public static PosSharedTerminalTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosSharedTerminalTexts En = new();

    private static readonly PosSharedTerminalTexts Ru = new()
    {
        ForeignView = "Счёт: {waiter} — только просмотр", ForeignPinHint = "Откроет менеджер или {waiter} по PIN-коду.", ForeignLead = "Счёт: {waiter}", ForeignUnlock = "Открыть", AskTitle = "Пречек",
        AskHint = "Напечатать весь заказ или часть одного гостя?", AskChanges = "В счёте есть неотправленные изменения; они сохранятся сначала.",
        AskNone = "Печатать пока нечего.", WholeOrder = "Весь заказ", PrecheckGuest = "Гость {n}",
    };
}
