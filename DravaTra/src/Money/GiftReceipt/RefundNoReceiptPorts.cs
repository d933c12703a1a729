using DravaTra.Sync;
using Garvora.Orders.Hall;
using Garvora.Orders.Pay;

namespace DravaTra.Money.GiftReceipt;

/// <summary>What the refund without a receipt needs from the till: the session, shift, operator, menu, inventory and the controller.</summary>
public sealed class RefundNoReceiptPorts
{
    public required Func<string?> LocationId { get; init; }
    public required Func<string> Currency { get; init; }
    public required Func<string> Locale { get; init; }
    /// <summary>The till works as a station (its server is on the local network).</summary>
    public required Func<bool> StationMode { get; init; }
    public required Func<bool> Online { get; init; }
    public required Func<string?> OpenShiftId { get; init; }
    /// <summary>The operator's permissions; null when none are known.</summary>
    public required Func<RolePermissions?> Permissions { get; init; }
    public required Func<string, RolePermissions> PermissionsOfRole { get; init; }
    public required Func<string?> Country { get; init; }
    public required Func<IEnumerable<CdnCategory>> Menu { get; init; }
    /// <summary>The inventory's item codes (a barcode or article → the item id).</summary>
    public required Func<CancellationToken, Task<IReadOnlyDictionary<string, string>>> Inventory { get; init; }
    public required Func<string, Task<ReceiptApproval?>> RequestApproval { get; init; }
    public required Func<ReceiptApproval?, ReceiptAudit> BuildAudit { get; init; }
    public required Func<NoReceiptRefundRequest, IProgress<NoReceiptRefundProgress>, CancellationToken, Task<NoReceiptRefundProgress>> Submit { get; init; }
    public required Func<FiscalOutcome, string> FiscalMessage { get; init; }
    /// <summary>The refund is recorded; the receipts (and for cash the shift) are refreshed.</summary>
    public required Func<ReceiptPayMethod, Task> Recorded { get; init; }
    public required Func<string> NewOpBase { get; init; }
    public required Action<Exception, string> Log { get; init; }
    public CancellationToken Life { get; init; }
}
