namespace Garvora.Orders.Bill;

/// <summary>
/// A printer a paper goes to: the bridge's device id, the bridge it hangs on (null: any, usually this
/// register's) and its display name. <see cref="Fiscal"/> marks the fiscal register printing the paper as a
/// non-fiscal document; its empty <see cref="DeviceId"/> means whichever register the location has.
/// </summary>
public sealed record PrinterTarget(string DeviceId, string? BridgeId = null, string? Name = null)
{
    public bool Fiscal { get; init; }
}
