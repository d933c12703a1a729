namespace DravaTra.Money;

/// <summary>The guest a sale goes on the tab for: normalized phone and an optional name.</summary>
public sealed record DebtGuest(string Phone, string? Name);
