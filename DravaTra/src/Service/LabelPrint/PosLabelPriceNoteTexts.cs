using Garvora.UI.Localization;

namespace DravaTra.Service.LabelPrint;

/// <summary>Notes about the prices labels print: shelf prices set by hand, and prices nothing on sale confirms.</summary>
public sealed record PosLabelPriceNoteTexts
{
    /// <summary>{n} is how many products have a shelf price set by hand.</summary>
    public string LabelsOverrideNote { get; init; } = "{n} products print their own shelf price";

    /// <summary>{n} is how many prices may be out of date.</summary>
    public string LabelsStaleNote { get; init; } = "{n} prices are not on the menu and may be out of date";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosLabelPriceNoteTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosLabelPriceNoteTexts En = new();

    private static readonly PosLabelPriceNoteTexts Ru = new()
    {
        LabelsOverrideNote = "У {n} товаров печатается своя полочная цена",
        LabelsStaleNote = "{n} цен нет в меню, они могут быть устаревшими",
    };
}
