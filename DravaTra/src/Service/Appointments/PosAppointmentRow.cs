namespace DravaTra.Service.Appointments;

/// <summary>A visit of today's list: the client, the service and who provides it, when it starts, and whether it is done.</summary>
public sealed record PosAppointmentRow(string Id, DateTimeOffset Start, string Name, string? Service, string? Provider, bool Done);
