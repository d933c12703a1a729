namespace DravaTra.Money.Comp;

/// <summary>
/// A staff meal about to close the order: <c>staff</c> (an employee eats, <see cref="StaffSub"/>) or
/// <c>guest</c> (the house treats a guest), the note, and whether the employee is past the day's norm.
/// </summary>
public sealed record StaffMealDraft(string Kind, string? StaffSub, string? StaffName, string Note, bool OverLimit = false);
