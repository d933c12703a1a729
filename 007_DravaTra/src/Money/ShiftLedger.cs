namespace DravaTra.Money;

public sealed class ShiftLedger { }
