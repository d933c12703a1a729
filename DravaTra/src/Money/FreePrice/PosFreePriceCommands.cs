using DravaTra.Catalog;

namespace DravaTra.Money.FreePrice;

/// <summary>The free-price commands of the order screen: their labels and the hint that says why one is off.</summary>
public static class PosFreePriceCommands
{
    public const string OpenAmountItem = "openAmountItem";
    public const string LinePriceOverride = "linePriceOverride";

    public static string? Label(string id, PosFreePriceTexts t) => id switch
    {
        OpenAmountItem => "✏\uFE0F " + t.OpenAmount,
        LinePriceOverride => "🏷\uFE0F " + t.PriceOverride,
        _ => null,
    };

    /// <summary>The command's hint: why it is off (feature off, order locked, no line, the line's refusal), else what it does.</summary>
    public static string? Hint(string id, PosCommandContext c, PosFreePriceTexts t, string? lineRefusal) => id switch
    {
        OpenAmountItem => !c.Flag("freePrice.openAmount") ? t.RefusalFeatureOff
            : c.Flag("freePrice.locked") ? t.RefusalOrderLocked
            : t.OpenAmountHint,
        LinePriceOverride => !c.Flag("freePrice.priceOverride") ? t.RefusalFeatureOff
            : c.Flag("freePrice.locked") ? t.RefusalOrderLocked
            : !c.Flag("freePrice.line") ? t.PickLine
            : lineRefusal is not null ? t.RefusalText(lineRefusal) ?? t.PickLine
            : t.PriceOverrideHint,
        _ => null,
    };
}
