using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>Wording of the hint under the catalogue search field.</summary>
public sealed record PosCatalogSearchTexts
{
    /// <summary>{name} is the item just added.</summary>
    public string Added { get; init; } = "Added: {name}";

    /// <summary>{q} is the query.</summary>
    public string NothingFound { get; init; } = "Nothing found for «{q}»";

    /// <summary>{name} is the item Enter adds.</summary>
    public string EnterAdds { get; init; } = "Enter adds {name}";

    /// <summary>{n} is the count of matches, {name} the one Enter adds.</summary>
    public string Found { get; init; } = "{n} found · Enter adds {name}";

    public static PosCatalogSearchTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosCatalogSearchTexts En = new();

    private static readonly PosCatalogSearchTexts Ru = new()
    {
        Added = "Добавлено: {name}",
        NothingFound = "По запросу «{q}» ничего нет",
        EnterAdds = "Enter добавит {name}",
        Found = "Найдено: {n} · Enter добавит {name}",
    };
}
