namespace DravaTra.Money.FreePrice;

/// <summary>The operator's own free-price rights; without one, a manager's PIN is asked.</summary>
public sealed record FreePriceOperator(string? Sub, bool CanOpenAmount, bool CanPriceOverride);
