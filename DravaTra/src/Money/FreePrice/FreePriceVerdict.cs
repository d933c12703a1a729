namespace DravaTra.Money.FreePrice;

/// <summary>
/// The check of an open amount or a price change: <see cref="Ok"/> to apply, <see cref="NeedsPin"/> when only
/// a manager's PIN is missing, or the <see cref="Refusal"/> code. It carries what is applied (line, unit
/// amount or price, quantity, name, reason), the direction and percent of a price change against the base,
/// and the risk events it leaves.
/// </summary>
public sealed record FreePriceVerdict
{
    /// <summary>A risk journal entry: its type, money amount and detail.</summary>
    public sealed record Risk(string Type, double Amount, string Detail);

    public bool Ok { get; init; }
    public bool NeedsPin { get; init; }
    public string? Refusal { get; init; }
    public string LineId { get; init; } = "";
    /// <summary>The location an open amount is sold at (its risk events go there); null for a price change.</summary>
    public string? LocationId { get; init; }
    /// <summary>The unit amount of an open amount, or the new unit price of a price change.</summary>
    public double Amount { get; init; }
    public int Qty { get; init; } = 1;
    public string? Name { get; init; }
    public string? Reason { get; init; }
    public string? Comment { get; init; }
    public bool Reset { get; init; }
    public FreePriceApprover? Approver { get; init; }
    /// <summary><c>down</c> or <c>up</c> against the base price; null when unchanged or not a price change.</summary>
    public string? Direction { get; init; }
    public double Percent { get; init; }
    public IReadOnlyList<Risk> RiskEvents { get; init; } = [];

    public static FreePriceVerdict Refused(string code) => new() { Refusal = code };
}
