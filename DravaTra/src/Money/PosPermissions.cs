using System.Text.Json.Nodes;
using Garvora.Orders.Signals;

namespace DravaTra.Money;

/// <summary>The account's role permissions on the till: where they are stored and the discount rule.</summary>
public static class PosPermissions
{
    /// <summary>Storage key of the account's role permissions file.</summary>
    public static string PathOf(string ownerId) => $"users/{ownerId}/pos-permissions.json";

    /// <summary>A discount needs a manager when the operator's limit is below it; without known permissions any discount does.</summary>
    public static bool DiscountNeedsApproval(RolePermissions? p, double percent) =>
        percent > 0 && (p is null || percent > p.MaxDiscountPercent + 1e-9);

    /// <summary>Roles that hold every till right when the account's file does not list them.</summary>
    private static readonly string[] ManagerRoles = ["owner", "admin", "manager"];

    /// <summary>
    /// The permissions file (<c>{"roles":{"cashier":{"canVoid":true,"maxDiscountPercent":10,…}}}</c>); null or a file
    /// without roles gives the role defaults: managers may do everything, any other role nothing without a manager.
    /// </summary>
    public static PosPermissionsConfig Parse(string? json)
    {
        var roles = new Dictionary<string, RolePermissions>(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(json) && JsonNode.Parse(json)?["roles"] is JsonObject listed)
            foreach (var (role, flags) in listed)
                if (flags is JsonObject o) roles[role] = Apply(Default(role), o);
        return new PosPermissionsConfig(roles);
    }

    /// <summary>What the role may do: its entry in the file, else the role default.</summary>
    public static RolePermissions Of(string? role, PosPermissionsConfig? config) =>
        role is not null && config?.Roles.TryGetValue(role, out var p) == true ? p : Default(role);

    /// <summary>The role's permissions with the employee's own overrides from the staff file on top.</summary>
    public static RolePermissions ForOperator(string? role, JsonObject? pos, PosPermissionsConfig? config) =>
        pos is null ? Of(role, config) : Apply(Of(role, config), pos);

    private static RolePermissions Default(string? role)
    {
        var all = role is not null && ManagerRoles.Contains(role, StringComparer.OrdinalIgnoreCase);
        return new RolePermissions
        {
            CanVoid = all, CanApprove = all, CanAttachGuest = all, CanAdjustPayment = all,
            ReprintNeedsApproval = !all, MaxDiscountPercent = all ? 100 : 0,
        };
    }

    private static RolePermissions Apply(RolePermissions p, JsonObject o)
    {
        bool Flag(string name, bool fallback) => o[name] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : fallback;
        return p with
        {
            CanVoid = Flag("canVoid", p.CanVoid),
            CanApprove = Flag("canApprove", p.CanApprove),
            CanAttachGuest = Flag("canAttachGuest", p.CanAttachGuest),
            CanAdjustPayment = Flag("canAdjustPayment", p.CanAdjustPayment),
            ReprintNeedsApproval = Flag("reprintNeedsApproval", p.ReprintNeedsApproval),
            MaxDiscountPercent = o["maxDiscountPercent"] is JsonValue m && m.TryGetValue<double>(out var d) ? d : p.MaxDiscountPercent,
        };
    }
}
