namespace DravaTra.Host;

/// <summary>What a remote approval covers beyond its kind: the discount in percent, the money at stake, and the lines concerned.</summary>
public sealed record RemoteApprovalScope(double? DiscountPct = null, double? Amount = null, IReadOnlyList<string>? LineIds = null);
