using DravaTra.Money;

namespace DravaTra.Host;

/// <summary>Turns what the operator's PIN pad gives into what order taking accepts: approvals and the operator's permissions.</summary>
public static class TakingApprovals
{
    /// <summary>An approval taking can rely on: one that names its approver; a dismissed or unsigned stamp is none.</summary>
    public static ReceiptApproval? ToTaking(ReceiptApproval? approval) =>
        approval is { BySub.Length: > 0 } ? approval : null;

    /// <summary>The operator's permissions as taking checks them; unknown permissions grant nothing (every gated action asks).</summary>
    public static RolePermissions ToTaking(RolePermissions? permissions) => permissions ?? new RolePermissions();
}
