namespace DravaTra.Hotel;

/// <summary>
/// What settling a folio does: <c>pay</c> (the balance only, the stay goes on) or <c>settle</c> (pay and close),
/// the balance in minor units (negative: owed back to the guest), the change to hand back from cash, and the
/// tenders that pay it.
/// </summary>
public sealed record FolioSettlePlan(string Op, bool PayOnly, long BalanceMinor, double Change, IReadOnlyList<FolioSettlePlan.Tender> Tenders)
{
    /// <summary>One way the balance is paid: <c>cash</c> or <c>card</c>, and its share in minor units.</summary>
    public sealed record Tender(string Method, long AmountMinor);
}
