namespace DravaTra.Taking;

/// <summary>A message from the floor to the kitchen about an order: text, when and by whom, and when and by whom the kitchen read it.</summary>
public sealed record PosKitchenMsg(string Id, string Text, string At, string? ByName, string? ReadAt, string? ReadBy);
