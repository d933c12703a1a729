namespace DravaTra.Controller;

/// <summary>A guest's history at the brand: the name on file, visits, money spent and the last visit (ISO time).</summary>
public sealed record PosCustomerHistory(string? Name, int Visits, double Spent, string? LastAt);
