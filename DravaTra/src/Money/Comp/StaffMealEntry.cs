namespace DravaTra.Money.Comp;

/// <summary>
/// A staff meal closed today: the order, <c>staff</c> or <c>guest</c>, who ate (null for a guest) and the
/// menu value written off.
/// </summary>
public sealed record StaffMealEntry(string OrderId, string Kind, string? StaffSub, double Amount, DateTimeOffset At);
