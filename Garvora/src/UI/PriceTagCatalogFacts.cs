namespace Garvora.UI;

/// <summary>What the menu adds to a product's label: the name on sale, the register code, and whether it sells by weight.</summary>
public sealed record PriceTagCatalogFacts(string? Name, string? Code, bool SoldByWeight);
