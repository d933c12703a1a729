namespace DravaTra.Money;

/// <summary>How posting a supplier payment to payables ended.</summary>
public enum PayableOutcome
{
    Posted,
    /// <summary>The shift is not synced yet, or the cloud is out of reach: nothing was posted.</summary>
    Offline,
    /// <summary>The operator may not post payables.</summary>
    Forbidden,
    /// <summary>The counterparty is not a supplier of the account.</summary>
    NotSupplier,
    Failed,
}
