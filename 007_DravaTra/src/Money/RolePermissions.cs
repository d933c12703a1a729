namespace DravaTra.Money;

public sealed class RolePermissions { }
