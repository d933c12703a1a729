/*
 * Holds the wording for choosing where this register prints: the device-level printer setting, the
 * per-print picker offered on pre-checks, and the notice when a chosen printer is gone. There is
 * one shared English record and one Russian record. For, named unlike the sibling records'
 * ForLocale, returns the Russian one only for the ru language key.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of where the register prints: this device's printer, the printer picker and a missing target.</summary>
public sealed record PosPrintRoutingTexts
{
    public string DeviceTitle { get; init; } = "This register's printer";
    public string DeviceHint { get; init; } = "Receipts and pre-checks from this register print here.";
    public string DeviceByRole { get; init; } = "By printer role (the location's setting)";
    public string AskOnPrecheck { get; init; } = "Ask for the printer on each pre-check";
    public string AskOnPrecheckHint { get; init; } = "Useful when several printers serve the hall.";
    public string NoPrinters { get; init; } = "No printers found on the bridge.";
    public string Offline { get; init; } = "offline";
    public string PickTitle { get; init; } = "Print on";
    public string PickHint { get; init; } = "Pick a printer for this print.";
    public string PickLoading { get; init; } = "Looking for printers…";
    /// <summary>
    /// PickByRole and DeviceByRole both name the default of printing by printer role. PickDevice
    /// and PickOthers head this register's printer and the remaining printers.
    /// </summary>
    public string PickByRole { get; init; } = "As usual";
    public string PickDevice { get; init; } = "This register";
    public string PickOthers { get; init; } = "Other printers";
    public string PrecheckTo { get; init; } = "Pre-check to…";
    /// <summary>
    /// The wording states that the print falls back to role routing when the chosen target no
    /// longer exists.
    /// </summary>
    public string TargetMissing { get; init; } = "The chosen printer is gone; printing by role.";

    public static PosPrintRoutingTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosPrintRoutingTexts En = new();

    private static readonly PosPrintRoutingTexts Ru = new()
    {
        DeviceTitle = "Принтер этой кассы", DeviceHint = "Чеки и пречеки этой кассы печатаются здесь.", DeviceByRole = "По роли принтера (настройка точки)",
        AskOnPrecheck = "Спрашивать принтер на каждом пречеке", AskOnPrecheckHint = "Удобно, когда зал обслуживают несколько принтеров.",
        NoPrinters = "На мосту не найдено принтеров.", Offline = "не в сети", PickTitle = "Печатать на", PickHint = "Выберите принтер для этой печати.",
        PickLoading = "Ищем принтеры…", PickByRole = "Как обычно", PickDevice = "Эта касса", PickOthers = "Другие принтеры",
        PrecheckTo = "Пречек на…", TargetMissing = "Выбранного принтера нет; печать по роли.",
    };
}
