namespace DravaTra.Service.Parcels;

/// <summary>A folio's meal package: the meals it gives.</summary>
public sealed record MealPackageInfo(IReadOnlyList<MealSlot> Meals);
