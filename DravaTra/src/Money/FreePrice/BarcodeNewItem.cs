namespace DravaTra.Money.FreePrice;

/// <summary>An item the server created for an unknown barcode: its id, name, price and item type.</summary>
public sealed record BarcodeNewItem(string Id, string Name, double Price, string? ItemType);
