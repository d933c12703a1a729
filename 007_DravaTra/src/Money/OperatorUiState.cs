namespace DravaTra.Money;

public sealed class OperatorUiState { }
