using DravaTra.Catalog;
using Garvora.Sync.SettingsSync;

namespace Garvora.Orders.State;

/// <summary>A location's view settings from the account's files: the local copy at hand, the cloud's file when fetched.</summary>
public sealed class ViewSettingsRepositorySource(PosViewSettingsRepository repository) : IPosViewSettingsSource
{
    public async Task<PosViewSettings?> PeekAsync(string locationId, CancellationToken ct = default) =>
        repository.PeekText(locationId) is { } text ? await repository.ComposeLiveAsync(text, ct).ConfigureAwait(false) : null;

    /// <summary>The cloud's file composed; null when it is missing or the cloud cannot be reached.</summary>
    public async Task<PosViewSettings?> FetchAsync(string locationId, CancellationToken ct = default)
    {
        try
        {
            var (text, _) = await repository.ReadLiveAsync(locationId, null, ct).ConfigureAwait(false);
            return text is null ? null : await repository.ComposeLiveAsync(text, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
    }
}
