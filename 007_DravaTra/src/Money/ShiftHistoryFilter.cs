namespace DravaTra.Money;

public sealed class ShiftHistoryFilter { }
