namespace DravaTra.Service.Upsell;

/// <summary>An item offered beside the ticket, with its menu name and price.</summary>
public sealed record UpsellSuggestion(string ItemId, string Name, double Price);
