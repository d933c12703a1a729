namespace DravaTra.Money;

/// <summary>What going over a guest's tab limit takes.</summary>
public enum DebtLimitGate
{
    /// <summary>The sale fits the limit.</summary>
    None,
    /// <summary>Over the limit; this operator may approve it themselves.</summary>
    Approvable,
    /// <summary>Over the limit; a manager must approve.</summary>
    NeedsManager,
}
