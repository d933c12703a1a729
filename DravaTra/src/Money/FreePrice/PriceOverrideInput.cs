namespace DravaTra.Money.FreePrice;

/// <summary>A new unit price for a ticket line (NaN when not a number), or a reset to the base price, with the reason.</summary>
public sealed record PriceOverrideInput(string LineId, double Price, bool Reset, string? Reason, string? Comment,
    FreePriceApprover? Approver = null);
