namespace DravaTra.Money;

/// <summary>The corporate-account tender: the account looked up by its code, the amount suggested, busy and error.</summary>
public sealed record CorporateUiState
{
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public CorporatePreview? Preview { get; init; }
    /// <summary>What to charge: the due amount capped by what the account may spend today.</summary>
    public double? Suggested { get; init; }
}

/// <summary>A corporate account as the lookup shows it; amounts in minor units.</summary>
public sealed record CorporatePreview(string AccountId, string EmployeeName, string? ClientName, bool Postpaid,
    long BalanceMinor, long SpendableMinor);
