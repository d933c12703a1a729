namespace DravaTra.App.Design.Library;

/// <summary>One designer-column pick list row: the dish/category id the config
/// needs, the display name, and an optional secondary hint.</summary>
public sealed record PosDesignCbRef(string Id, string Name, string? Hint = null);
