using Garvora.Auth.Storage;

namespace Garvora.Orders.Data;

/// <summary>
/// The last orders list kept on disk for stale-while-revalidate: shown at once (with its age) while
/// the fresh list is fetched, and served when the cloud cannot be reached.
/// </summary>
public sealed class SwrOrdersStore(SessionCache cache, Func<long>? clock = null)
{
    private const string Key = "orders-aggregate";
    private readonly Func<long> _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    /// <summary>The kept list and its age in ms; null when none is kept.</summary>
    public (string Text, long AgeMs)? Peek() => cache.Read(Key) is { } kept ? (kept.Text, Math.Max(0, _now() - kept.SavedAtMs)) : null;

    public void Save(string text) => cache.Write(Key, text);
}
