namespace DravaTra.Catalog;

/// <summary>An element of a wrapping row to fit: its id and natural width.</summary>
public sealed record PosFitItem(string Id, double Width);
