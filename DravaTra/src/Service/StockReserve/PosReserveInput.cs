namespace DravaTra.Service.StockReserve;

/// <summary>
/// A reservation to make: the account and this location, the attempt id (a retry sends the same one, so it reserves
/// once), where the stock is held, the item, how much, for whom and until when, and whether it travels here.
/// </summary>
public sealed record PosReserveInput(string OwnerId, string LocationId, string ReservationId, string AtLocationId,
    string ItemId, string? VariantId, string ItemName, double Qty, string CustomerName, string? CustomerPhone,
    string Until, string? Note, bool Transfer, string? ByName);
