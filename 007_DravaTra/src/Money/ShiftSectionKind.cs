namespace DravaTra.Money;

public enum ShiftSectionKind { }
