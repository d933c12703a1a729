namespace DravaTra.Money;

public sealed class DebtUiState { }
