namespace DravaTra.Taking;

/// <summary>
/// An item reserved for a customer: what and how much, where it is picked up and where it is taken from, until when,
/// for whom and by whom, and the transfer between locations when it travels.
/// </summary>
public sealed record PosReservation
{
    public string Id { get; init; } = "";
    public string ItemId { get; init; } = "";
    public string? VariantId { get; init; }
    public string Sku { get; init; } = "";
    public string ItemName { get; init; } = "";
    public double Qty { get; init; }
    public string AtLocationId { get; init; } = "";
    public string AtLocationName { get; init; } = "";
    public string FromLocationId { get; init; } = "";
    public string FromLocationName { get; init; } = "";
    /// <summary>The day it is held until (yyyy-MM-dd).</summary>
    public string Until { get; init; } = "";
    public string CustomerName { get; init; } = "";
    public string? CustomerPhone { get; init; }
    public string? Note { get; init; }
    public string? ByName { get; init; }
    public PosReservationTransfer? Transfer { get; init; }
}

/// <summary>The move of a reserved item from the location holding it to the pickup location; sent once on its way.</summary>
public sealed record PosReservationTransfer(string SourceLocationName, string ToLocationName, bool Sent);
