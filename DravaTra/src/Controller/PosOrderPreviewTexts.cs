using System.Globalization;
using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>Wording of the order preview on an open-bill card.</summary>
public sealed record PosOrderPreviewTexts
{
    /// <summary>Accessible name of the preview list.</summary>
    public string Aria { get; init; } = "Order items";

    /// <summary>Name shown for an item the menu no longer knows.</summary>
    public string Unknown { get; init; } = "Unknown item";

    public string Less { get; init; } = "Show less";

    /// <summary>{n} is the count of hidden lines.</summary>
    public string More { get; init; } = "+{n} more";

    /// <summary>The expander text for <paramref name="n"/> hidden lines.</summary>
    public string MoreText(int n) => More.Replace("{n}", n.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);

    public static PosOrderPreviewTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosOrderPreviewTexts En = new();

    private static readonly PosOrderPreviewTexts Ru = new()
    {
        Aria = "Позиции заказа",
        Unknown = "Неизвестная позиция",
        Less = "Свернуть",
        More = "ещё {n}",
    };
}
