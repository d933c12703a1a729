namespace DravaTra.Service.Upsell;

/// <summary>An item bought together with another, and how many orders held both.</summary>
public sealed record CopurchaseEntry(string ItemId, int Orders);
