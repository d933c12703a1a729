namespace DravaTra.Money;

/// <summary>A guest of the account's guest directory (CRM): phone and name.</summary>
public sealed record DirectoryGuest(string Phone, string? Name);
