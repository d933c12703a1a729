namespace Garvora.Orders.Hall;

/// <summary>A category offered when a new item is created from an unknown barcode.</summary>
public sealed record BarcodeNewItemCategory(string Id, string Name);
