namespace Garvora.Orders.Pay;

/// <summary>A foreign currency the location takes in cash: its code, the rate (local units per one unit) and the rate's date (yyyy-MM-dd).</summary>
public sealed record ForeignCashCurrency(string Code, double Rate, string? RateDate);
