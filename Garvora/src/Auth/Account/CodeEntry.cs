namespace Garvora.Auth.Account;

/// <summary>
/// One code of <c>users/{owner}/codes.json</c> (keyed by code id): a QR code of a location — a
/// table's (<see cref="Type"/> "table" or none) or another kind — with the table's service charge.
/// </summary>
public sealed class CodeEntry
{
    public string? Name { get; init; }
    public string? LocationId { get; init; }
    public string? Type { get; init; }
    public bool Disabled { get; init; }
    public bool ServiceChargeEnabled { get; init; }
    /// <summary><c>percentage</c> or <c>fixed</c>.</summary>
    public string? ServiceChargeType { get; init; }
    public double ServiceChargeValue { get; init; }
}
