namespace DravaTra.Service.StockReserve;

/// <summary>A ticket line as the reserve guard checks it: the item (and variant), quantity and name.</summary>
public sealed record PosReserveGuardLine(string ItemId, string? VariantId, double Quantity, string Name)
{
    public string Sku => PosStockReserve.LineSku(ItemId, VariantId);
}
