namespace DravaTra.Service.Parcels;

/// <summary>Covers this register has charged to a folio's meals on <see cref="Day"/> (yyyy-MM-dd) that the package data may not show yet.</summary>
public sealed record MealStamp(string Day, IReadOnlyDictionary<string, int> Used);
