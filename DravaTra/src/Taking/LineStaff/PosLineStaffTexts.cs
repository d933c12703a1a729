/*
 * Holds the wording of the staff-on-lines sheet as init-only texts whose defaults are the English
 * ones. ForLocale hands out one of two shared instances: the defaults, or a Russian set built over
 * them. Texts with a {key} placeholder are filled through Fill, one key at a time, so a
 * translation may put the placeholder anywhere in its sentence.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking.LineStaff;

/// <summary>Wording of naming the staff on ticket lines.</summary>
public sealed record PosLineStaffTexts
{
    public string Command { get; init; } = "Staff on lines";
    public string Title { get; init; } = "Who did it";
    public string Intro { get; init; } = "Pick who provided the service or sold the item; their work is counted to them.";
    public string Me { get; init; } = "Me";
    public string Clear { get; init; } = "Clear";
    public string Close { get; init; } = "Close";
    public string Search { get; init; } = "Find a staff member";
    public string Loading { get; init; } = "Loading staff…";
    public string None { get; init; } = "Nobody found.";
    public string MasterTag { get; init; } = "on the lines";
    public string ScopeAll { get; init; } = "All lines";
    public string ScopeLine { get; init; } = "This line";
    public string ScopeAria { get; init; } = "Which lines";
    public string RoleSeller { get; init; } = "seller";
    /// <summary>{who} is the provider's word (master, stylist …).</summary>
    public string RoleProvider { get; init; } = "{who}";
    /// <summary>{n} is the count of lines.</summary>
    public string TargetsProviders { get; init; } = "{n} services";
    public string TargetsSellers { get; init; } = "{n} items";
    /// <summary>{name} is the staff member.</summary>
    public string CurrentOne { get; init; } = "Now: {name}";
    /// <summary>
    /// Unlike CurrentOne, neither of these two takes a placeholder, so they are shown as they
    /// stand.
    /// </summary>
    public string CurrentMixed { get; init; } = "Now: several people";
    public string CurrentNone { get; init; } = "Nobody is named yet";
    public string LineSeller { get; init; } = "Sold by {name}";
    public string LineProvider { get; init; } = "By {name}";
    public string BlockedPaid { get; init; } = "The bill is already paid; staff can no longer change.";
    public string BlockedEmpty { get; init; } = "No line takes a staff member.";
    public string Assigned { get; init; } = "Staff named";
    public string Cleared { get; init; } = "Staff cleared";

    /// <summary>
    /// Takes a single key and value; a template with several placeholders needs one call per key.
    /// </summary>
    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    /// <summary>
    /// Only a locale whose language key is "ru" gets Russian; any other locale, null included, gets
    /// English.
    /// </summary>
    public static PosLineStaffTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// The bare defaults, so the English set is exactly the property initialisers above.
    /// </summary>
    private static readonly PosLineStaffTexts En = new();

    /// <summary>
    /// Overrides every text except RoleProvider, which keeps "{who}" in Russian too.
    /// </summary>
    private static readonly PosLineStaffTexts Ru = new()
    {
        Command = "Сотрудник в позициях", Title = "Кто выполнил", Intro = "Выберите, кто оказал услугу или продал товар; работа засчитается ему.",
        Me = "Я", Clear = "Очистить", Close = "Закрыть", Search = "Найти сотрудника", Loading = "Загружаем сотрудников…", None = "Никого не найдено.",
        MasterTag = "уже в позициях", ScopeAll = "Все позиции", ScopeLine = "Эта позиция", ScopeAria = "Какие позиции",
        RoleSeller = "продавец", TargetsProviders = "услуг: {n}", TargetsSellers = "товаров: {n}", CurrentOne = "Сейчас: {name}",
        CurrentMixed = "Сейчас: несколько человек", CurrentNone = "Никто ещё не указан", LineSeller = "Продал(а) {name}",
        LineProvider = "Выполнил(а) {name}", BlockedPaid = "Счёт уже оплачен; сотрудника больше не изменить.",
        BlockedEmpty = "Нет позиций, где указывается сотрудник.", Assigned = "Сотрудник указан", Cleared = "Сотрудник убран",
    };
}
