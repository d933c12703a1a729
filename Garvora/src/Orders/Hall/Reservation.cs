namespace Garvora.Orders.Hall;

/// <summary>A table reservation (or an appointment with a staff resource) as the hall reads it.</summary>
public sealed class Reservation
{
    public string Id { get; init; } = "";
    public string? Name { get; init; }
    public string? Phone { get; init; }
    public int PartySize { get; init; }
    /// <summary>Start as an ISO time.</summary>
    public string? Start { get; init; }
    public int DurationMinutes { get; init; }
    /// <summary><c>booked</c>, <c>confirmed</c>, <c>arrived</c>, <c>seated</c>, <c>cancelled</c>, <c>no_show</c>, <c>completed</c>.</summary>
    public string? Status { get; init; }
    public string? Comment { get; init; }
    /// <summary>The table (code id) the reservation holds.</summary>
    public string? CodeId { get; init; }
    public string? TableLabel { get; init; }
    /// <summary>The staff member booked (appointments).</summary>
    public string? ResourceId { get; init; }
    /// <summary>The menu item of the service booked (appointments).</summary>
    public string? ServiceId { get; init; }
}
