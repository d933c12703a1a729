using Garvora.Orders.Hall;

namespace Garvora.Core.Orders;

/// <summary>
/// The stop list applied to a dish's choices (variants, add-ons, modifier options): what starts
/// picked, which picks are dead now, and their badge and warning. A stopped choice stays
/// visible; a pick of it holds the sale until it is changed. A modifier removed with "no" is no
/// dead pick.
/// </summary>
public static class OptionAvailability
{
    public static bool Stopped(IStopListed choice, DateTimeOffset now) => ModifierGroups.StoppedAt(choice, now);

    /// <summary>Each variant group's starting variant: its default when sellable, else its first sellable one, else its default (or first) all the same.</summary>
    public static IEnumerable<(string Group, string Variant)> DefaultVariants(CdnMenuItem item, DateTimeOffset now)
    {
        foreach (var g in item.VariantGroups)
        {
            var pick = g.Variants.FirstOrDefault(v => v.IsDefault && !Stopped(v, now))
                ?? g.Variants.FirstOrDefault(v => !Stopped(v, now))
                ?? g.Variants.FirstOrDefault(v => v.IsDefault) ?? g.Variants.FirstOrDefault();
            if (pick is not null) yield return (g.Id, pick.Id);
        }
    }

    /// <summary>The default modifier picks without the options stopped now.</summary>
    public static IEnumerable<(string Group, IReadOnlyList<string> Options)> DefaultModifiers(IEnumerable<CdnModifierGroup> groups, DateTimeOffset now) =>
        ModifierGroups.DefaultsWhere(groups, o => !Stopped(o, now));

    public static string VariantKey(string groupId, string variantId) => "variant-" + groupId + "-" + variantId;
    public static string AddonKey(string addonId) => "addon-" + addonId;
    public static string ModifierKey(string groupId, string optionId) => "modifier-" + groupId + "-" + optionId;

    /// <summary>The names of the picked choices that are stopped now, in menu order: variants, add-ons, then modifiers not removed with "no".</summary>
    public static IReadOnlyList<string> StoppedChoices(CdnMenuItem item, IReadOnlyDictionary<string, string> variants,
        IEnumerable<string> addons, IReadOnlyDictionary<string, IReadOnlyList<string>> modifiers,
        IReadOnlyDictionary<string, string> prefixes, DateTimeOffset now)
    {
        var res = new List<string>();
        foreach (var g in item.VariantGroups)
            if (variants.TryGetValue(g.Id, out var id) && g.Variants.FirstOrDefault(v => v.Id == id) is { } v && Stopped(v, now))
                res.Add(v.Name);
        var picked = addons.ToHashSet(StringComparer.Ordinal);
        res.AddRange(item.Addons.Where(a => picked.Contains(a.Id) && Stopped(a, now)).Select(a => a.Name));
        foreach (var g in item.Modifiers)
        {
            var mine = modifiers.GetValueOrDefault(g.Id) ?? [];
            res.AddRange(g.Options.Where(o => mine.Contains(o.Id) && Stopped(o, now)
                && prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, o.Id)) != ModifierGroups.No).Select(o => o.Name));
        }
        return res;
    }

    /// <summary>The badge of a stopped choice.</summary>
    public static string Badge(string locale) => OrderWords.Pick(locale, "Unavailable", "Стоп-лист", "სტოპ-ლისტი");

    /// <summary>The footer warning naming the dead picks.</summary>
    public static string Warning(IReadOnlyList<string> stops, string locale) =>
        OrderWords.Pick(locale, "Unavailable now, change the choice: ", "Сейчас недоступно, измените выбор: ",
            "ახლა მიუწვდომელია, შეცვალეთ არჩევანი: ") + string.Join(", ", stops);
}
