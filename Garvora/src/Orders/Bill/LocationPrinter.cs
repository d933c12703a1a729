namespace Garvora.Orders.Bill;

/// <summary>A printer the location's bridges report, with its bridge role and whether it is offline now.</summary>
public sealed record LocationPrinter(PrinterTarget Target, string? Role, bool Offline)
{
    public string DeviceId => Target.DeviceId;
    public string? BridgeId => Target.BridgeId;
    public string? Name => Target.Name;
}
