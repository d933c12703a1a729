namespace Garvora.Core.Orders;

/// <summary>
/// Curbside pickup: the guest's car and where it waits. Every field is optional; an empty block
/// still says the guest asked for curbside.
/// </summary>
public sealed record OrderCurbside(
    string? Car = null,
    string? Color = null,
    string? Plate = null,
    string? Spot = null,
    string? ArrivedAt = null);
