namespace DravaTra.Service.School;

/// <summary>A payment of the family that can still be refunded: when, how much, how much is left to refund, and the invoice.</summary>
public sealed record SchoolPosPayment(string EntryId, string? OrderId, string At, long AmountMinor, long RefundableMinor, string? InvoiceId)
{
    /// <summary>What a refund names of the payment.</summary>
    public SchoolPosPaymentRef Target => new(EntryId, OrderId);
}

/// <summary>The payment a refund goes against: its ledger entry and the op id it was booked under.</summary>
public sealed record SchoolPosPaymentRef(string EntryId, string? OrderId);
