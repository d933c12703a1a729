namespace DravaTra.Hotel;

/// <summary>A ticket line as the meal package sees it: id, name, quantity, its price and whether the package may cover it.</summary>
public sealed record MealLine(string LineId, string Name, double Quantity, double Gross, bool Eligible);
