namespace DravaTra.Money;

/// <summary>A gift card redeemed on the bill: which card, its last digits, the amount taken and the balance left, in minor units.</summary>
public sealed record AppliedGiftCard(string CardId, string? Last4, long AppliedMinor, long BalanceMinor);
