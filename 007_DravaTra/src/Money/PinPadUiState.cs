namespace DravaTra.Money;

public sealed class PinPadUiState { }
