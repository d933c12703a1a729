using Garvora.Core.Support;
using Garvora.Sync;

namespace Garvora.Auth.Session;

/// <summary>
/// Reads a feed (the orders list) from the location's LAN bridge first, within a time limit, then
/// from the cloud, and at last serves the text it served before. <see cref="Source"/> says where the
/// last text came from and <see cref="SourceChanged"/> tells when that moves.
/// </summary>
public sealed class LanFeedFallback(Func<ILanFeed?> feed, ICoreLog? log, int timeoutMs)
{
    private readonly object _gate = new();
    private string? _last;
    private long _lastVersion = -1;

    public LanFeedSource Source { get; private set; } = LanFeedSource.Cloud;

    public event Action<LanFeedSource>? SourceChanged;

    public async Task<string> FetchAsync(Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        if (feed() is { } lan)
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(timeoutMs);
            try
            {
                if (await lan.ReadAsync(limit.Token).ConfigureAwait(false) is { } snap)
                    return Served(snap.Text, snap.Version, new LanFeedSource(true, snap.Included, snap.Name, snap.AsOfMs, snap.CloudReachable));
            }
            catch (Exception ex) when (!ct.IsCancellationRequested && ex is OperationCanceledException or IOException or HttpRequestException or TimeoutException)
            {
                log?.Info("lan", "feed from the bridge: " + ex.GetType().Name + ", the cloud is asked");
            }
        }
        try { return Served(await cloud(ct).ConfigureAwait(false), -1, LanFeedSource.Cloud); }
        catch (Exception ex) when (!ct.IsCancellationRequested && _last is { } last)
        {
            log?.Warn("lan", "feed: neither the bridge nor the cloud, the last text is served", ex);
            return last;
        }
    }

    /// <summary>The bridge's pushed text when it is newer than what was served last; null otherwise.</summary>
    public string? NewerBridgeText()
    {
        var snap = feed()?.Latest;
        lock (_gate) return snap is not null && snap.Version > _lastVersion ? snap.Text : null;
    }

    private string Served(string text, long version, LanFeedSource source)
    {
        bool moved;
        lock (_gate)
        {
            _last = text;
            if (version >= 0) _lastVersion = version;
            moved = Source.Bridge != source.Bridge || source.Bridge && !SameSet(Source.Included, source.Included);
            Source = source;
        }
        if (moved) SourceChanged?.Invoke(source);
        return text;
    }

    private static bool SameSet(IReadOnlySet<string>? a, IReadOnlySet<string>? b) =>
        a is null ? b is null : b is not null && a.SetEquals(b);
}
