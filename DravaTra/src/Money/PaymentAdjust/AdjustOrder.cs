namespace DravaTra.Money.PaymentAdjust;

/// <summary>A paid order as the adjust sees it: its tenders, the changes already made, the day it was paid and whether its shift is still open.</summary>
public sealed record AdjustOrder(string OrderId, double TotalAmount, IReadOnlyList<AdjustTender> Tenders,
    IReadOnlyList<AdjustRecord> Adjustments, string PaidDate, bool ShiftOpen)
{
    /// <summary>Cash the drawer can give back for this order (card → cash).</summary>
    public double BackcashAvailable { get; init; } = double.MaxValue;

    /// <summary>What a medium paid now, after the changes already made.</summary>
    public double ByMethod(string medium) => PosPaymentAdjust.TendersAfter(Tenders, Adjustments)
        .Where(t => PosPaymentAdjust.Medium(t.Method) == medium).Sum(t => t.Amount);

    public double CardPortion => ByMethod("card");
}

/// <summary>One tender of a payment: method and amount.</summary>
public sealed record AdjustTender(string Method, double Amount);
