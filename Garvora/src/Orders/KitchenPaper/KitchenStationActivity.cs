namespace Garvora.Orders.KitchenPaper;

/// <summary>Which stations are off right now, each with the station standing in for it (null: its lines print nowhere).</summary>
public sealed record KitchenStationActivity(IReadOnlyDictionary<string, string?> Off);
