namespace Garvora.Orders.KitchenPaper;

/// <summary>Where a kitchen paper goes: the bridge role (<c>kitchen_printer</c>, <c>receipt_printer</c>), the device, and a backup device.</summary>
public sealed record KitchenPrintTarget(string Role, string? DeviceId, string? BackupDeviceId)
{
    /// <summary>The target of a station's printer.</summary>
    public static KitchenPrintTarget For(KitchenStationPrinter printer) =>
        new("kitchen_printer", printer.DeviceId, printer.BackupDeviceId);
}
