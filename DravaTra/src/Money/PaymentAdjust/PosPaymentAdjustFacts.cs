namespace DravaTra.Money.PaymentAdjust;

/// <summary>The facts an adjust verdict rests on: the order, the settings, the country, the operator and the register probe (RU only).</summary>
public sealed record PosPaymentAdjustFacts(AdjustOrder Order, PosPaymentAdjustSettings Settings, string Country,
    AdjustOperator Operator, AdjustKktProbe? Probe);
