namespace DravaTra.Money;

/// <summary>The account's role permissions on the till: where they are stored and the discount rule.</summary>
public static class PosPermissions
{
    /// <summary>Storage key of the account's role permissions file.</summary>
    public static string PathOf(string ownerId) => $"users/{ownerId}/pos-permissions.json";

    /// <summary>A discount needs a manager when the operator's limit is below it; without known permissions any discount does.</summary>
    public static bool DiscountNeedsApproval(RolePermissions? p, double percent) =>
        percent > 0 && (p is null || percent > p.MaxDiscountPercent + 1e-9);
}
