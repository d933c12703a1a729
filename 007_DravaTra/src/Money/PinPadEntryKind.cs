namespace DravaTra.Money;

public enum PinPadEntryKind { }
