using Garvora.Core.Orders;

namespace DravaTra.Host;

/// <summary>
/// Menu allergens as the dish card and the guest alert show them: the menu's free-form entries brought to the allergen
/// codes (<see cref="GuestAllergies.Codes"/>), an emoji per code and the name in the cashier's language.
/// </summary>
public static class Allergens
{
    private static readonly IReadOnlyDictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["wheat"] = "gluten", ["dairy"] = "milk", ["lactose"] = "milk", ["egg"] = "eggs", ["peanut"] = "peanuts",
        ["soya"] = "soy", ["tree nuts"] = "nuts", ["nut"] = "nuts", ["shellfish"] = "crustaceans", ["sulfites"] = "sulphites",
        ["sulphite"] = "sulphites", ["mollusks"] = "molluscs", ["lupine"] = "lupin",
    };

    private static readonly IReadOnlyDictionary<string, string> Emoji = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["gluten"] = "🌾", ["crustaceans"] = "🦐", ["eggs"] = "🥚", ["fish"] = "🐟", ["peanuts"] = "🥜", ["soy"] = "🫘",
        ["milk"] = "🥛", ["nuts"] = "🌰", ["celery"] = "🥬", ["mustard"] = "🟡", ["sesame"] = "⚪", ["sulphites"] = "🍷",
        ["lupin"] = "🌼", ["molluscs"] = "🦪",
    };

    /// <summary>
    /// The item's allergens as codes: trimmed, lower case, known spellings mapped to their code, each once; known codes
    /// in the standard order first, unknown entries after them as written.
    /// </summary>
    public static IReadOnlyList<string> Normalize(IReadOnlyList<string>? allergens)
    {
        var ids = (allergens ?? []).Where(a => !string.IsNullOrWhiteSpace(a))
            .Select(a => a.Trim().ToLowerInvariant()).Select(a => Aliases.GetValueOrDefault(a, a))
            .Distinct(StringComparer.Ordinal).ToList();
        return [.. GuestAllergies.Codes.Where(ids.Contains), .. ids.Where(i => !GuestAllergies.Codes.Contains(i))];
    }

    /// <summary>The code's emoji; a warning sign for an unknown one.</summary>
    public static string EmojiOf(string id) => Emoji.GetValueOrDefault(id, "⚠️");

    /// <summary>The name from the language's table; an unknown code is shown with a capital first letter.</summary>
    public static string Label(string id, IReadOnlyDictionary<string, string> names) =>
        names.TryGetValue(id, out var n) ? n : id.Length > 0 ? char.ToUpperInvariant(id[0]) + id[1..] : id;
}
