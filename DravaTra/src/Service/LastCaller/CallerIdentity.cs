namespace DravaTra.Service.LastCaller;

/// <summary>What the guest directory knows of a number: the guest's name and how many orders they made.</summary>
public sealed record CallerIdentity(string? Name, int TotalOrders);
