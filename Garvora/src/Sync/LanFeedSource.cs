namespace Garvora.Sync;

/// <summary>
/// Where the orders feed comes from: the cloud, or a bridge on the LAN while the cloud is out of
/// reach. A bridge feed names the origins (registers) whose journal entries its snapshot already
/// holds (<see cref="Included"/>), the bridge's name, when its snapshot was taken (Unix ms) and whether the bridge
/// itself reaches the cloud.
/// </summary>
public sealed record LanFeedSource(bool Bridge, IReadOnlySet<string>? Included, string? Name = null, long? AsOfMs = null,
    bool CloudReachable = false)
{
    public static LanFeedSource Cloud { get; } = new(false, null);
}
