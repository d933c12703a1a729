namespace DravaTra.Controller;

/// <summary>The attached guest's card on the ticket: still loading, or the history, debt and memberships found.</summary>
public sealed record PosCustomerCard(bool Loading, PosCustomerHistory? History, double? Debt, IReadOnlyList<PosMembership> Memberships)
{
    /// <summary>The card while the guest's data is being fetched.</summary>
    public static PosCustomerCard Pending { get; } = new(true, null, null, []);
}
