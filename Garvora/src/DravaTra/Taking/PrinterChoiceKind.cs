namespace DravaTra.Taking;

/// <summary>A section of the printer picker: this register's own printer, a printer group, or all other printers.</summary>
public enum PrinterChoiceKind { ThisTerminal, Group, All }
