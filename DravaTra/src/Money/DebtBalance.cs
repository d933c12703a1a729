namespace DravaTra.Money;

/// <summary>A guest's open tab: what they owe (0 for a directory guest with no tab).</summary>
public sealed record DebtBalance(string Phone, string? Name, double Balance);
