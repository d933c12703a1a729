namespace DravaTra.Offline;

/// <summary>
/// The disk outlook of the register's data: free space, the data's size, how fast it grows (bytes a
/// day; null until two samples a while apart exist), the days until the disk is full (null while it
/// does not grow) and the free space the register needs to keep working offline.
/// </summary>
public sealed record StorageOutlook(long? FreeBytes, long? UsageBytes, double? GrowthPerDay, double? DaysLeft, long NeedBytes)
{
    /// <summary>True when the free space is below what the register needs.</summary>
    public bool Short => FreeBytes is { } free && free < NeedBytes;
}
