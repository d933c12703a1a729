namespace DravaTra.Money.PaymentAdjust;

/// <summary>Where an adjust run stopped.</summary>
public enum PaymentAdjustStage
{
    /// <summary>Not run yet.</summary>
    Pending,
    /// <summary>Fiscal documents (if any) printed and the order took the change.</summary>
    Done,
    /// <summary>Nothing was applied: the change stops here, with no trace to undo.</summary>
    Compensated,
    /// <summary>The first correction printed, the second did not: resume to finish.</summary>
    CorrectionDone,
    /// <summary>A correction document's outcome is unknown.</summary>
    CorrectionIndefinite,
    /// <summary>The documents printed but the order's answer is unknown.</summary>
    ReceiptIndefinite,
}
