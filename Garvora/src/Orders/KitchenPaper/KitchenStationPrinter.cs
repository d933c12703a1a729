namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// A printer that prints a station's tickets from a register: the station, the location, the bridge device and a
/// backup, paper width (characters) and codepage, whether "also in order" lines print, and until when the
/// assignment holds (null: always).
/// </summary>
public sealed record KitchenStationPrinter(
    string StationId, string? LocationId, string? DeviceId, string? BackupDeviceId,
    int Width = 42, string? Codepage = null, bool? OtherStations = null, long? UntilMs = null, bool Enabled = true);
