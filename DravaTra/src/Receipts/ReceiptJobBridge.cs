using DravaTra.Service.PrintQueue;

namespace DravaTra.Receipts;

/// <summary>A receipt print still in the bridge's queue: its operation, printer, tries, last error and when it was queued.</summary>
public sealed record ReceiptBridgeItem(string OpId, string? DeviceId, int Attempts, string? LastError, DateTimeOffset QueuedAt);

/// <summary>The receipts among the bridge's print jobs.</summary>
public static class ReceiptJobBridge
{
    /// <summary>Receipt and fiscal receipt jobs still queued on the bridge, oldest first.</summary>
    public static IReadOnlyList<ReceiptBridgeItem> Pending(IReadOnlyList<BridgePrintJob> jobs) =>
        jobs.Where(j => j.Role is "receipt" or "fiscal")
            .OrderBy(j => j.QueuedAt)
            .Select(j => new ReceiptBridgeItem(j.OpId, j.DeviceId, j.Attempts, j.LastErr, j.QueuedAt)).ToList();
}
