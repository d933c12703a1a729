/*
 * Immutable positional records that carry snapshot data: payment amounts and method, delivery
 * address with optional coordinates, location time zone, internal and external numbers, source and
 * state codes; each compares by value.
 */
namespace DravaTra.Paper;

/// <summary>
/// The two change fields default to null, so they may be omitted when constructing.
/// </summary>
public sealed record SnapshotPayment(
    string State,
    long? PaidMinor,
    long? DueMinor,
    string Method,
    string CollectedBy,
    long? ChangeFromMinor = null,
    long? ChangeMinor = null);

/// <summary>
/// Lat and Lng are nullable, allowing a delivery without coordinates.
/// </summary>
public sealed record SnapshotDelivery(
    string Address,
    string Entrance,
    string Floor,
    string Apartment,
    string DoorCode,
    string Landmark,
    double? Lat,
    double? Lng);

public sealed record SnapshotLocation(
    string Id,
    string Name,
    string TimeZone);

public sealed record SnapshotNumber(
    string Internal,
    string External,
    string ExternalPlatform);

public sealed record SnapshotSource(
    string Code,
    bool Manual,
    string Brand);

public sealed record SnapshotState(
    string Code,
    string Status,
    string CancelReason);
