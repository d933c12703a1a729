namespace DravaTra.Catalog;

/// <summary>A variant (size, colour) the picker offers: its id, full and short labels, price, the group it is shown under and its swatch colour.</summary>
public sealed record PosSkuChoice(string VariantId, string Label, string Short, double Price, string? Group = null, string? SwatchHex = null);
