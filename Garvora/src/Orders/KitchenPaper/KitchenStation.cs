namespace Garvora.Orders.KitchenPaper;

/// <summary>A kitchen station (hot shop, bar): the menu categories it cooks; no categories means it gets the whole order.</summary>
public sealed record KitchenStation(string Id, string Name, IReadOnlyList<string> CategoryIds, string? LocationId = null);
