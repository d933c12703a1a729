namespace DravaTra.Catalog;

/// <summary>Choices an options sheet opens with (a quick tile's or a repeated line's): variants per group, add-ons, modifiers and quantity.</summary>
public sealed record PosItemOptionsPreset(
    IReadOnlyDictionary<string, string> Variants,
    IReadOnlyList<string> Addons,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Modifiers,
    int Quantity);
