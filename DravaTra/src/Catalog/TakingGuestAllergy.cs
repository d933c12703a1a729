using DravaTra.Controller;
using DravaTra.Taking;
using Garvora.Core.Orders;

namespace DravaTra.Catalog;

/// <summary>The guest's allergy alert on the ticket: when it is offered, which lines hold the allergens, and its wording.</summary>
public static class TakingGuestAllergy
{
    /// <summary>Offered where the screen takes order notes and the ticket has a location.</summary>
    public static bool Offered(TakingUi ui, TakingScreenOptions options) => options.OrderNotes && ui.Location is not null;

    /// <summary>Line id → the guest's allergens the line's item contains; lines without a hit are left out.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> LineMatches(TakingUi ui)
    {
        var result = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        if (GuestAllergies.Normalize(ui.GuestAllergy) is not { Codes.Count: > 0 } allergy) return result;
        var menu = ui.Categories.SelectMany(c => c.Items).GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First());
        foreach (var line in ui.AllLines)
        {
            var item = line.Item ?? menu.GetValueOrDefault(line.ItemId);
            var has = (item?.Allergens ?? []).Select(a => a.Trim().ToLowerInvariant()).ToHashSet(StringComparer.Ordinal);
            var hits = allergy.Codes.Where(has.Contains).ToList();
            if (hits.Count > 0) result[line.LineId] = hits;
        }
        return result;
    }

    /// <summary>The allergen's name in the language.</summary>
    public static string NameOf(string code, string? locale) => AllergenNames.NameOf(code, locale);

    /// <summary>The line's mark: "⚠ Contains: gluten, milk".</summary>
    public static string MarkText(IReadOnlyList<string> hits, string containsLabel, string? locale) =>
        "⚠ " + containsLabel + ": " + string.Join(", ", hits.Select(h => NameOf(h, locale).ToLowerInvariant()));

    /// <summary>The alert's plaque: the title, the allergens and the guest's note.</summary>
    public static string PlaqueText(GuestAllergy allergy, string title, string? locale)
    {
        var names = string.Join(", ", allergy.Codes.Select(c => NameOf(c, locale)));
        var text = title + (names.Length > 0 ? ": " + names : "");
        return string.IsNullOrWhiteSpace(allergy.Note) ? text : text + " — " + allergy.Note.Trim();
    }
}
