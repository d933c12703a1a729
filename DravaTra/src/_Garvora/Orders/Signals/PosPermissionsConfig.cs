using DravaTra.Money;

namespace Garvora.Orders.Signals;

/// <summary>The account's role permissions file as read: what each role may do on the till, by role name.</summary>
public sealed record PosPermissionsConfig(IReadOnlyDictionary<string, RolePermissions> Roles);
