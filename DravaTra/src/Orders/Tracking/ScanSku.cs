namespace DravaTra.Orders.Tracking;

/// <summary>A variant (SKU) a line is sold as, picked or scanned: its id, its label (size, colour) and its own price.</summary>
public sealed record ScanSku(string VariantId, string? Label, double? Price);
