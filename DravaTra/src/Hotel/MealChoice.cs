namespace DravaTra.Hotel;

/// <summary>What a room charge takes from the guest's meal package: the meal, covers, the package's day and the ticket lines it covers.</summary>
public sealed record MealChoice(string Meal, int Covers, string Day, IReadOnlyList<string> LineIds);
