using DravaTra.Money;

namespace DravaTra.Service.QuickMenu;

/// <summary>Texts of the quick-menu tab chips. English by default; Russian built in.</summary>
public sealed record PosQuickTabTexts
{
    public string QmTabAria { get; init; } = "Quick menu, tab {n}";

    public static PosQuickTabTexts En { get; } = new();

    public static PosQuickTabTexts Ru { get; } = new() { QmTabAria = "Быстрое меню, вкладка {n}" };

    public static PosQuickTabTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
