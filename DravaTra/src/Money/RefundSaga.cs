namespace DravaTra.Money;

/// <summary>
/// A refund that runs in phases — the registry records it, the drawer pays cash out, the fiscal
/// register prints it — kept on disk until every phase is done, so a crash or a lost answer can
/// be resumed instead of repeated.
/// </summary>
public sealed record RefundSaga
{
    public string Id { get; init; } = "";
    public string LocationId { get; init; } = "";
    /// <summary>The sale being refunded.</summary>
    public Receipt? Sale { get; init; }
    /// <summary>The refund receipt once the registry recorded it.</summary>
    public Receipt? Refund { get; init; }
    /// <summary>The amount asked for, positive.</summary>
    public double Amount { get; init; }
    /// <summary>How the money goes back (cash moves the drawer).</summary>
    public DravaTra.Sync.ReceiptPayMethod Method { get; init; }
    public RefundStep Registry { get; init; } = RefundStep.Pending;
    public RefundStep Cash { get; init; } = RefundStep.Pending;
    public RefundStep Fiscal { get; init; } = RefundStep.Pending;
    /// <summary>ISO time the refund started.</summary>
    public string CreatedAt { get; init; } = "";
    /// <summary>Store credit issued instead of money, when the refund went to a gift credit.</summary>
    public RefundCredit? Credit { get; init; }

    /// <summary>True once the registry has recorded the refund: from then on it can only go forward.</summary>
    public bool RegistryAccepted => Registry == RefundStep.Done;

    /// <summary>True when no phase is left to run.</summary>
    public bool Finished => Registry == RefundStep.Done
        && Cash is RefundStep.Done or RefundStep.NotForCash or RefundStep.Skipped or RefundStep.NotApplicable
        && Fiscal is RefundStep.Done or RefundStep.Skipped or RefundStep.NotApplicable;
}

/// <summary>A store credit issued by a refund: its code, the code's last four, and whether it was e-mailed.</summary>
public sealed record RefundCredit(bool Issued, string? Code, string? Last4, bool Emailed);
