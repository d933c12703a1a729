namespace DravaTra.Money;

public enum PayableOutcome { }
