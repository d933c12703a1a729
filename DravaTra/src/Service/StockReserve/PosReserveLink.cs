namespace DravaTra.Service.StockReserve;

/// <summary>A reservation handed over with the sale on the ticket: paying the ticket closes it.</summary>
public sealed record PosReserveLink(string ReservationId, string AtLocationId, string Sku, string CustomerName);
