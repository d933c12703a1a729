using DravaTra.Service.Parcels;

namespace DravaTra.Hotel;

/// <summary>The guests' meal packages of a location for one day (yyyy-MM-dd), by folio id.</summary>
public sealed record MealPackages(string Day, IReadOnlyDictionary<string, MealPackageInfo> ByFolio);
