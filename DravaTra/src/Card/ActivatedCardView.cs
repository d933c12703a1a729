namespace DravaTra.Card;

/// <summary>The confirmation shown after a gift card was activated or loaded: heading, the card's last digits, the balance line and an optional note.</summary>
public sealed record ActivatedCardView(string Title, string Last4, string BalanceLabel, string Balance, string Currency, string? Note);
