namespace DravaTra.Money.Advance;

/// <summary>What an order owes before an advance: its total, what was prepaid already and the rest.</summary>
public sealed record AdvanceQuote(string OrderId, string LocationId, string Currency, double Total, double Prior, double Remaining);
