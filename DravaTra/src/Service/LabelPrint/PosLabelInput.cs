using Garvora.UI;

namespace DravaTra.Service.LabelPrint;

/// <summary>
/// One product's label as it will print: the product, its shelf price, a promo price (null: none), whether its shelf
/// life is tracked per batch, what the menu adds, and whether it was just weighed (the packing time prints too).
/// </summary>
public sealed record PosLabelInput(LabelProduct Product, ShelfPrice Price, double? PromoPrice, bool Tracked,
    PriceTagCatalogFacts Facts, bool Weighed);
