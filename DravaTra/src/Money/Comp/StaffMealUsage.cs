namespace DravaTra.Money.Comp;

/// <summary>How many staff meals one employee had today and their menu value.</summary>
public sealed record StaffMealUsage(int Count, double Amount);
