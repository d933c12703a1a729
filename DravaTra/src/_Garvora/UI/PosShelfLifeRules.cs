using DravaTra.Service.LabelPrint;

namespace Garvora.UI;

/// <summary>
/// Which products have their shelf life kept per batch by the stock (by product or by category): their use-by date
/// comes from the batch, so bulk labels leave it off.
/// </summary>
public sealed class PosShelfLifeRules(IReadOnlySet<string> productIds, IReadOnlySet<string> categories)
{
    /// <summary>Whether the product's shelf life is tracked per batch (it must have a shelf life at all).</summary>
    public bool Tracked(LabelProduct p) =>
        p.ShelfLifeDays is > 0 && (productIds.Contains(p.Id) || p.Category is { } c && categories.Contains(c));
}
