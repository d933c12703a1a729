namespace DravaTra.Taking.LineStaff;

/// <summary>The lines targeted: how many, how many are provider (service) and seller lines, and the staff already on them.</summary>
public sealed record LineStaffSummary(int Count, int Providers, int Sellers, IReadOnlySet<string> Assigned);
