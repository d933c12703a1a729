using DravaTra.Money;

namespace DravaTra.DaySummary;

/// <summary>
/// Loads the day's receipts: from the cloud while online; from the local copy when offline or when
/// the cloud fails with a network error (stale); with the receipts still waiting in the sync
/// journal added once each.
/// </summary>
public sealed class DaySummarySource(
    Func<string, CancellationToken, Task<IReadOnlyList<Receipt>>> online,
    Func<string, CancellationToken, Task<IReadOnlyList<Receipt>?>> cached,
    Func<bool> isOnline,
    Func<Exception, bool> isNetworkError,
    Func<DateTimeOffset>? clock,
    Func<string, CancellationToken, Task<IReadOnlyList<Receipt>>>? pending)
{
    public async Task<DaySummaryLoad> LoadAsync(string locationId, CancellationToken ct = default)
    {
        var at = clock?.Invoke() ?? DateTimeOffset.UtcNow;
        IReadOnlyList<Receipt>? receipts = null;
        var stale = false;
        if (isOnline())
        {
            try { receipts = await online(locationId, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception ex) when (isNetworkError(ex) || ex is TimeoutException or OperationCanceledException) { }
            catch (Exception) { return new DaySummaryLoad(at, null, true, false); }
        }
        if (receipts is null)
        {
            receipts = await cached(locationId, ct).ConfigureAwait(false);
            stale = true;
            if (receipts is null) return new DaySummaryLoad(at, null, true, true);
        }
        if (pending is not null)
        {
            var waiting = await pending(locationId, ct).ConfigureAwait(false);
            var known = receipts.Select(r => r.Id).ToHashSet(StringComparer.Ordinal);
            receipts = [.. receipts, .. waiting.Where(r => known.Add(r.Id))];
        }
        return new DaySummaryLoad(at, receipts, false, stale);
    }
}
