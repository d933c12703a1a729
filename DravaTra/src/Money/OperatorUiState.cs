namespace DravaTra.Money;

/// <summary>The till's operator and the permissions their role (with personal overrides) grants; both null when nobody is signed in by PIN.</summary>
public sealed record OperatorUiState(PinOperator? Operator, RolePermissions? Permissions);
