namespace DravaTra.Controller;

/// <summary>A guest the customer search found: phone, name, visits, debt and the last digits of a saved card.</summary>
public sealed record PosCustomerCandidate(string Phone, string Name, int? Visits, double? Debt, string CardLast4);
