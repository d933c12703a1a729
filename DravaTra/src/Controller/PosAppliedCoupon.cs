namespace DravaTra.Controller;

/// <summary>A coupon applied to the ticket: its code, its rule (<c>percent</c> or <c>amount</c>) and value, and what it takes off.</summary>
public sealed record PosAppliedCoupon(string Code, string Type, double Value, double Amount);
