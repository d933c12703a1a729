using Garvora.Orders.Hall;

namespace DravaTra.Catalog;

/// <summary>What the variant picker shows for an item: the item, its name and the variants on sale.</summary>
public sealed record PosSkuPickData(CdnMenuItem Item, string Name, IReadOnlyList<PosSkuChoice> Choices)
{
    /// <summary>
    /// The picker's data for an item whose first variant group is its size matrix: one choice per variant not stopped
    /// now, priced as the item plus the variant; the other groups name the choice's group (its colour line).
    /// </summary>
    public static PosSkuPickData Of(CdnMenuItem item, DateTimeOffset now)
    {
        var matrix = item.VariantGroups.FirstOrDefault();
        var choices = matrix is null ? [] : matrix.Variants
            .Where(v => !Garvora.Core.Orders.OptionAvailability.Stopped(v, now))
            .Select(v => new PosSkuChoice(v.Id, item.Name + " " + v.Name, v.Name,
                Math.Round(item.Price + v.Price, 2, MidpointRounding.AwayFromZero), matrix.Name)).ToList();
        return new PosSkuPickData(item, item.Name, choices);
    }
}
