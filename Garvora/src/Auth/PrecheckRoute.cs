using Garvora.Orders.Bill;

namespace Garvora.Auth;

/// <summary>Where a picked printer is reached: the target, and the id of this register's own bridge (null when unknown).</summary>
public sealed record PrecheckRoute(PrinterTarget Target, string? LocalBridgeId)
{
    /// <summary>The target hangs on another bridge than this register's, so the job goes through the cloud to it.</summary>
    public bool Remote => !string.IsNullOrEmpty(Target.BridgeId) && LocalBridgeId is not null && Target.BridgeId != LocalBridgeId;
}
