namespace DravaTra.Money.Layaway;

/// <summary>One payment made on a layaway (an advance): when, how, how much, and the refund that undid it if any.</summary>
public sealed record LayawayPayment(string PaidAt, string Method, double Amount, string? RefundedBy = null);
