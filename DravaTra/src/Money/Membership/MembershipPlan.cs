namespace DravaTra.Money.Membership;

/// <summary>A membership plan on sale: its price, and the visits and days it gives (null for no limit).</summary>
public sealed record MembershipPlan(string Id, string Name, long PriceMinor, int? Visits = null, int? Days = null);
