namespace DravaTra.Money;

/// <summary>The tab tender of the payment sheet: the ledger and directory loaded, the limit, and a pending override question.</summary>
public sealed record DebtUiState
{
    public bool Loading { get; init; }
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public IReadOnlyList<DebtRecord> Records { get; init; } = [];
    public IReadOnlyList<DirectoryGuest> Directory { get; init; } = [];
    /// <summary>The location's tab limit per guest in minor units; null for no limit.</summary>
    public long? LimitMinor { get; init; }
    /// <summary>The operator may approve going over the limit.</summary>
    public bool CanApprove { get; init; }
    /// <summary>The guest's last tab transaction.</summary>
    public DebtRecord? Last { get; init; }
    /// <summary>The question the server asked before booking over the limit; null when none is pending.</summary>
    public string? Confirm { get; init; }
}
