using DravaTra.Catalog;

namespace DravaTra.Design.Draft;

/// <summary>
/// Who asks which workspace to show: the device, the workspace its cashier picked, the one assigned at launch (from a
/// phone), the devices known at the location (a device profile of an unknown device is free), the app and the form factor.
/// </summary>
public sealed record PosWorkspaceContext(string? DeviceId, string? Chosen, string? Launch, IReadOnlyCollection<string> KnownDevices,
    string App, PosFormFactor? Form);
