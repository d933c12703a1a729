using Garvora.UI.Localization;

namespace DravaTra.Service.LabelPrint;

/// <summary>Wording of the label printing command.</summary>
public sealed record PosLabelCommandTexts
{
    public string Labels { get; init; } = "Labels and price tags";
    public string LabelsEmpty { get; init; } = "Add products to the ticket to print their labels";

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosLabelCommandTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosLabelCommandTexts En = new();

    private static readonly PosLabelCommandTexts Ru = new()
    {
        Labels = "Ярлыки и ценники", LabelsEmpty = "Добавьте товары в чек, чтобы напечатать их ярлыки",
    };
}
