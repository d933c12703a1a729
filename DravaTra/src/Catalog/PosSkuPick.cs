using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;

namespace DravaTra.Catalog;

/// <summary>The rules of the variant picker: what a tap does, the picker's groups, a scanned variant.</summary>
public static class PosSkuPick
{
    /// <summary>A group of choices under its title (null: no title).</summary>
    public sealed record Group(string? Title, IReadOnlyList<PosSkuChoice> Choices);

    /// <summary>
    /// A tap on an item with sizes: the options page when picking is not allowed or the item is weighed; the only size
    /// at once when there is one; the picker when there are several.
    /// </summary>
    public static PosSkuTapMode TapMode(CdnMenuItem item, bool allow, bool weighted)
    {
        if (!allow || weighted || item.SoldByWeight) return PosSkuTapMode.Options;
        var sizes = item.VariantGroups.FirstOrDefault()?.Variants.Count(v => !OptionAvailability.Stopped(v, DateTimeOffset.UtcNow)) ?? 0;
        return sizes switch { 0 => PosSkuTapMode.Options, 1 => PosSkuTapMode.AddOne, _ => PosSkuTapMode.Pick };
    }

    /// <summary>The choices grouped by their group, groups in first-seen order.</summary>
    public static IReadOnlyList<Group> Groups(IReadOnlyList<PosSkuChoice> choices) =>
        [.. choices.GroupBy(c => c.Group).Select(g => new Group(g.Key, [.. g]))];

    /// <summary>The item's variant a scanned code names (its id, case-insensitive); null for another code.</summary>
    public static CdnVariant? ByCode(CdnMenuItem item, string code) =>
        item.VariantGroups.SelectMany(g => g.Variants).FirstOrDefault(v => string.Equals(v.Id, code.Trim(), StringComparison.OrdinalIgnoreCase));
}
