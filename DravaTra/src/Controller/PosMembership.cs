namespace DravaTra.Controller;

/// <summary>A membership the guest holds: the plan, visits left and the stored balance in minor units with its currency.</summary>
public sealed record PosMembership(string PlanName, int? VisitsRemaining, long? BalanceMinor, string? Currency);
