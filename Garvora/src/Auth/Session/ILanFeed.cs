namespace Garvora.Auth.Session;

/// <summary>
/// A snapshot a LAN bridge serves for a feed: its text, a version that only grows, the registers (origins) whose journal
/// entries it already holds, the bridge's name, when it was taken (Unix ms) and whether the bridge reaches the cloud.
/// </summary>
public sealed record LanFeedSnapshot(string Text, long Version, IReadOnlySet<string> Included, string? Name = null,
    long? AsOfMs = null, bool CloudReachable = false);

/// <summary>One feed of the location's LAN bridge (e.g. the open orders).</summary>
public interface ILanFeed
{
    /// <summary>The newest snapshot already pushed to this register; null when none arrived.</summary>
    LanFeedSnapshot? Latest { get; }

    /// <summary>Asks the bridge for its snapshot; null when it has none.</summary>
    Task<LanFeedSnapshot?> ReadAsync(CancellationToken ct);
}
