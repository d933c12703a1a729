namespace DravaTra.Autonomy;

/// <summary>
/// What the renewal and the offline outlook know of the station's data bundle: registered, device
/// revoked, key lost, the bundle's version, its expiry and the time by which it must sync again
/// (Unix seconds), and how many days the location allows offline.
/// </summary>
public sealed record BundleFacts(bool Provisioned, bool DeviceRevoked, bool KeyLost, long? BundleVersion,
    long? BundleExp, long? BundleSyncUntil, int? AutonomyDays)
{
    /// <summary>True when a renewal can help: registered, not revoked, the key still here.</summary>
    public bool Renewable => Provisioned && !DeviceRevoked && !KeyLost;
}
