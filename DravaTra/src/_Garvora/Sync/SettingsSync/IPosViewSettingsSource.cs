using DravaTra.Catalog;

namespace Garvora.Sync.SettingsSync;

/// <summary>Where a location's view settings come from: what is at hand now, and what the cloud holds.</summary>
public interface IPosViewSettingsSource
{
    /// <summary>The settings at hand without the network (the local copy); null when there are none.</summary>
    Task<PosViewSettings?> PeekAsync(string locationId, CancellationToken ct = default);

    /// <summary>The settings as the cloud holds them now; null when they cannot be had.</summary>
    Task<PosViewSettings?> FetchAsync(string locationId, CancellationToken ct = default);
}
