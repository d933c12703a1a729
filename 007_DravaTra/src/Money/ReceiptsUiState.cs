namespace DravaTra.Money;

public sealed class ReceiptsUiState { }
