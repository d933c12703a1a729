namespace DravaTra.Money.FreePrice;

/// <summary>
/// An item sold at a typed amount: the unit amount (NaN when not a number), quantity, name, reason code and
/// comment; for an unknown scanned code, the code and whether Russian marking rules apply.
/// </summary>
public sealed record OpenAmountInput(string LineId, double Amount, int Qty, string? Name, string? Reason, string? Comment,
    string? Barcode = null, bool RuMarking = false, FreePriceApprover? Approver = null);
