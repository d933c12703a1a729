namespace DravaTra.Service.LabelPrint;

/// <summary>
/// A product to label: its catalog and menu items, names (by language), codes, unit and pack size, category and storage
/// keys (<c>meat</c>, <c>chilled</c>…), shelf life, supplier, catalog price and the shelf price set by hand.
/// </summary>
public sealed record LabelProduct(string Id, string Name)
{
    public string? CatalogItemId { get; init; }
    public string? MenuItemId { get; init; }
    public IReadOnlyDictionary<string, string> Names { get; init; } = new Dictionary<string, string>();
    public string? Barcode { get; init; }
    public string? Sku { get; init; }

    /// <summary><c>pcs</c>, <c>kg</c>, <c>g</c>, <c>l</c>, <c>ml</c>.</summary>
    public string? Unit { get; init; }

    /// <summary>The pack size in <see cref="Unit"/> (0.5 for a 0.5 kg pack); null for loose goods.</summary>
    public double? UnitValue { get; init; }
    public string? Category { get; init; }
    public string? Storage { get; init; }
    public int? ShelfLifeDays { get; init; }
    public string? Supplier { get; init; }
    public double? Price { get; init; }
    public double? ShelfPrice { get; init; }

    /// <summary>The name in the language ("ru-RU" uses "ru"), else the product's name.</summary>
    public string DisplayName(string? locale) =>
        Names.TryGetValue((locale ?? "").Split('-', '_')[0].ToLowerInvariant(), out var n) && n.Length > 0 ? n : Name;
}
