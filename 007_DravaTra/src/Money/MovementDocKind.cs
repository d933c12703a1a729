namespace DravaTra.Money;

public enum MovementDocKind { }
