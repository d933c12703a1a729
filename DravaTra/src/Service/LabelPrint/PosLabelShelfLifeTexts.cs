using Garvora.UI.Localization;

namespace DravaTra.Service.LabelPrint;

/// <summary>Wording about shelf life on labels.</summary>
public sealed record PosLabelShelfLifeTexts
{
    /// <summary>{n} is how many products keep their use-by date per batch.</summary>
    public string BulkTrackedSkipped { get; init; } = "{n} products keep their use-by date per batch: it is left off these labels";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosLabelShelfLifeTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosLabelShelfLifeTexts En = new();

    private static readonly PosLabelShelfLifeTexts Ru = new()
    {
        BulkTrackedSkipped = "У {n} товаров срок годности ведётся по партиям: на этих ярлыках его нет",
    };
}
