namespace DravaTra.Service.Parcels;

/// <summary>A meal of a guest's meal package (breakfast, lunch, dinner): how many covers a day it gives (0: no limit) and how many are used today.</summary>
public sealed record MealSlot(string Meal, int Limit, int Used);
