namespace DravaTra.Hardware;

/// <summary>
/// The machine as the device report describes it: platform, screens, app, device class, the form the register runs
/// as, operating system, maker and model (null when the host could not tell), the app's version, how many monitors,
/// whether they extend rather than clone, and the register's window.
/// </summary>
public sealed record PosDeviceSnapshot(
    string Platform, IReadOnlyList<PosScreenInfo> Screens, string App, string DeviceClass, string Form,
    string? Os, string? OsVersion, string? Manufacturer, string? Model, string AppVersion,
    int Count, bool Extended, PosWindowInfo? Window);
