namespace DravaTra.Taking;

/// <summary>
/// A manual discount as the cashier sets it: <c>pct</c> (percent) or <c>amount</c> (money) with its value and reason, and
/// who approved it when it was above the cashier's limit.
/// </summary>
public sealed record PosCheckDiscountRule(string Type, double Value, string? Reason)
{
    public const string Percent = "pct";
    public const string Amount = "amount";

    public string? ApprovalBySub { get; init; }
    public string? ApprovalTicket { get; init; }
    public string? ApprovedByName { get; init; }

    /// <summary>What the rule takes off <paramref name="baseSum"/>: a share of it, or the amount; never below 0 nor above the base; cents.</summary>
    public double AmountOf(double baseSum)
    {
        if (baseSum <= 0 || Value <= 0) return 0;
        var off = Type == Percent ? baseSum * Math.Min(Value, 100) / 100 : Value;
        return Math.Round(Math.Min(off, baseSum), 2, MidpointRounding.AwayFromZero);
    }
}
