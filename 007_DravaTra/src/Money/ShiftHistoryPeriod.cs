namespace DravaTra.Money;

public enum ShiftHistoryPeriod { }
