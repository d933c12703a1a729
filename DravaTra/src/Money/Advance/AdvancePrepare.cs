namespace DravaTra.Money.Advance;

/// <summary>The server's answer before an advance: the quote, or why none can be taken.</summary>
public sealed record AdvancePrepare(AdvanceBlock Block, AdvanceQuote? Quote = null);
