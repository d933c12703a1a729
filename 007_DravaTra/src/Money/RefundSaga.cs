namespace DravaTra.Money;

public sealed class RefundSaga { }
