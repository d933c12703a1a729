namespace Garvora.Orders.KitchenPaper;

/// <summary>A value the cashier typed for an item (label and value), printed under it.</summary>
public sealed record KitchenInput(string Label, string Value);
