namespace DravaTra.Money;

public sealed record CashShiftUiState;
