namespace DravaTra.Money;

public enum PosTicketPlacement { }
