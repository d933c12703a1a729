namespace DravaTra.Money.Membership;

/// <summary>
/// A membership about to be sold: the plan (its list price <see cref="PlanPriceMinor"/>), the price agreed
/// (<see cref="PriceMinor"/>, lower when a discount was given), the guest and the tender.
/// </summary>
public sealed record MembershipSaleDraft(string PlanId, string PlanName, long PriceMinor, long PlanPriceMinor,
    string? CustomerName, string? Phone, MembershipSaleTender Tender);
