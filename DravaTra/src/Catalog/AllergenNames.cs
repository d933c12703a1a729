using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>The names of the allergen codes (<c>gluten</c>, <c>milk</c>, …) in the guest's or cashier's language.</summary>
public static class AllergenNames
{
    private static readonly IReadOnlyDictionary<string, string> En = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["gluten"] = "Gluten", ["crustaceans"] = "Crustaceans", ["eggs"] = "Eggs", ["fish"] = "Fish",
        ["peanuts"] = "Peanuts", ["soy"] = "Soy", ["milk"] = "Milk", ["nuts"] = "Tree nuts", ["celery"] = "Celery",
        ["mustard"] = "Mustard", ["sesame"] = "Sesame", ["sulphites"] = "Sulphites", ["lupin"] = "Lupin",
        ["molluscs"] = "Molluscs",
    };

    private static readonly IReadOnlyDictionary<string, string> Ru = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["gluten"] = "Глютен", ["crustaceans"] = "Ракообразные", ["eggs"] = "Яйца", ["fish"] = "Рыба",
        ["peanuts"] = "Арахис", ["soy"] = "Соя", ["milk"] = "Молоко", ["nuts"] = "Орехи", ["celery"] = "Сельдерей",
        ["mustard"] = "Горчица", ["sesame"] = "Кунжут", ["sulphites"] = "Сульфиты", ["lupin"] = "Люпин",
        ["molluscs"] = "Моллюски",
    };

    /// <summary>Code → name for the locale; English for any language without its own table.</summary>
    public static IReadOnlyDictionary<string, string> For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>The name of one code; an unknown code is shown as it is.</summary>
    public static string NameOf(string code, string? locale) => For(locale).TryGetValue(code, out var n) ? n : code;
}
