namespace DravaTra.Host;

/// <summary>The server's answer to a stored-value refund (preview or close): the amount in minor units, the card or plan label, and whether it was already refunded.</summary>
public sealed record StoredValueRefundQuote(long RefundMinor, string Label, bool Duplicate);
