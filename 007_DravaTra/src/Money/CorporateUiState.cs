namespace DravaTra.Money;

public sealed class CorporateUiState { }
