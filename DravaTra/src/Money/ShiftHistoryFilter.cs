namespace DravaTra.Money;

/// <summary>The shift history filter: a period and one cashier (empty for all).</summary>
public sealed record ShiftHistoryFilter(ShiftHistoryPeriod Period, string CashierSub)
{
    public ShiftHistoryFilter() : this(ShiftHistoryPeriod.Recent, "") { }

    /// <summary>True when the filter narrows the default list.</summary>
    public bool Active => Period != ShiftHistoryPeriod.Recent || CashierSub.Length > 0;
}
