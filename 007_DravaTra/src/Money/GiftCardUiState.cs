namespace DravaTra.Money;

public sealed class GiftCardUiState { }
