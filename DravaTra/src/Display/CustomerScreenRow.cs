namespace DravaTra.Display;

/// <summary>A ticket line on the customer screen: its quantity prefix (<c>2 × </c>, empty for one), name, amount and photo (null: none).</summary>
public sealed record CustomerScreenRow(string Qty, string Name, string Amount, string? ImageUrl = null);
