namespace DravaTra.Service.StockReserve;

/// <summary>The reservation form as typed: the place, quantity, customer name and the day it is held until (yyyy-MM-dd).</summary>
public sealed record PosReserveDraft(string AtLocationId, double Quantity, string CustomerName, string Until);
