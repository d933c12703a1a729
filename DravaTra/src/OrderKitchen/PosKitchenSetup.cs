using Garvora.Orders.KitchenPaper;

namespace DravaTra.OrderKitchen;

/// <summary>
/// The kitchen as the owner's KDS settings (<c>kds-settings.json</c>) describe it: which locations have kitchen
/// stations or station printers, so kitchen commands such as "Rush" only show where a kitchen is there to see them.
/// </summary>
public sealed class PosKitchenSetup
{
    private readonly KitchenStations.Settings _settings;

    private PosKitchenSetup(KitchenStations.Settings settings) => _settings = settings;

    /// <summary>No settings read yet (or none at all): no location has a kitchen.</summary>
    public static PosKitchenSetup None { get; } = new(KitchenStations.ParseSettings(null));

    /// <summary>Reads the KDS settings JSON; bad or empty text gives a setup with no kitchen.</summary>
    public static PosKitchenSetup Parse(string? json) => new(KitchenStations.ParseSettings(json));

    /// <summary>Whether the location has a kitchen station (one without a location serves all) or an enabled station printer.</summary>
    public bool Connected(string? locationId) =>
        locationId is not null
        && (_settings.Stations.Any(s => string.IsNullOrEmpty(s.LocationId) || s.LocationId == locationId)
            || _settings.StationPrinters.Any(p => p.Enabled && p.LocationId == locationId));
}
