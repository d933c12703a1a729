namespace DravaTra.Catalog;

/// <summary>What the cashier typed in the item-edit form: the name, the price as text, and whether to drop the location's own price.</summary>
public sealed record ItemEditDraft(string Name, string PriceText, bool ResetPrice);
