namespace DravaTra.Service.Appointments;

/// <summary>A booked service found in the menu: its item id, name and price.</summary>
public sealed record VisitCatalogHit(string Id, string Name, double Price);
