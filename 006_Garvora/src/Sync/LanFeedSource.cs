namespace Garvora.Sync;

/// <summary>
/// Where the orders feed comes from: the cloud, or a bridge on the LAN while the cloud is out of
/// reach. A bridge feed names the origins (registers) whose journal entries its snapshot already
/// holds (<see cref="Included"/>).
/// </summary>
public sealed record LanFeedSource(bool Bridge, IReadOnlySet<string>? Included)
{
    public static LanFeedSource Cloud { get; } = new(false, null);
}
