/*
 * Holds the three strings on a quick tile's face: English by default, with a Russian instance
 * chosen through ForLocale. The {price} and {name} placeholders are completed through Fill, which
 * hands the work to MoneyTexts.Fill.
 */
using DravaTra.Money;

namespace DravaTra.Service.QuickMenu;

/// <summary>Texts on a quick tile's face. English by default; Russian built in.</summary>
public sealed record PosQuickTileFaceTexts
{
    public string PriceFrom { get; init; } = "from {price}";
    public string StopBadge { get; init; } = "Stopped";
    public string TileAria { get; init; } = "Quick tile {name}";

    public static PosQuickTileFaceTexts En { get; } = new();

    /// <summary>
    /// All three texts are set, so none falls back to English.
    /// </summary>
    public static PosQuickTileFaceTexts Ru { get; } = new() { PriceFrom = "от {price}", StopBadge = "Стоп", TileAria = "Плитка {name}" };

    public static PosQuickTileFaceTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
