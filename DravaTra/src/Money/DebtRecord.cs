namespace DravaTra.Money;

/// <summary>
/// One row of the guest tab ledger: a sale put on the tab (positive amount) or a repayment
/// (negative), keyed by the guest's normalized phone.
/// </summary>
public sealed record DebtRecord(string Phone, double Amount, string At)
{
    public string? Name { get; init; }
    public string? OrderId { get; init; }
    public string? LocationId { get; init; }
}
