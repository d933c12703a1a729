namespace DravaTra.Remote.Identify;

/// <summary>Where the "About this device" sheet takes its facts from.</summary>
public sealed class PosAboutSources
{
    public required string DeviceId { get; init; }
    /// <summary>The support code cached for the signed-in account; null when none.</summary>
    public required Func<string?> CachedCode { get; init; }
    /// <summary>The account's current support code from the cloud; throws when it cannot be had.</summary>
    public required Func<CancellationToken, Task<string>> LoadCode { get; init; }
    /// <summary>The account owner's id; throws or gives null while offline or signed out.</summary>
    public required Func<CancellationToken, Task<string?>> OwnerId { get; init; }
    /// <summary>The register's location; null before one is set.</summary>
    public required Func<string?> LocationId { get; init; }
}
