namespace DravaTra.Money.GiftReceipt;

/// <summary>A menu item (or one of its variants) a refund without a receipt can pick: its price and its POS code.</summary>
public sealed record NoReceiptCatalogItem(string Id, string? VariantId, string Name, double Price, string? Code);
