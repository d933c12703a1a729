namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// What the fiscal register said before an adjust: the register, a note ("ffd_unknown" when the
/// fiscal data format could not be read) and whether documents must carry the payment subject sign.
/// </summary>
public sealed record AdjustKktProbe(AdjustKkt Kkt, string? Note, bool SubjectSign)
{
    public bool Reachable => Kkt.Reachable;
}
