namespace DravaTra.Money;

public sealed class CashReportPrintLabels { }
