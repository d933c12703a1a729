namespace DravaTra.Money;

public sealed class WorkShift { }
