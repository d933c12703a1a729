namespace DravaTra.Money;

public enum ReportKind { }
