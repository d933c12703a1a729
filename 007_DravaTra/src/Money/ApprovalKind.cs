namespace DravaTra.Money;

public enum ApprovalKind { }
