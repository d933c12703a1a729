namespace DravaTra.Money;

/// <summary>The gift-card tender: the card looked up by its code, the amount suggested, busy and error.</summary>
public sealed record GiftCardUiState
{
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public GiftCardPreview? Preview { get; init; }
    /// <summary>What to redeem: the due amount capped by the card's balance.</summary>
    public double? Suggested { get; init; }
    /// <summary>The cards already redeemed on the bill.</summary>
    public IReadOnlyList<AppliedGiftCard> Applied { get; init; } = [];
}

/// <summary>A gift card as the lookup shows it; the balance in minor units.</summary>
public sealed record GiftCardPreview(string CardId, string? Last4, long BalanceMinor, string? ExpiresAt);
