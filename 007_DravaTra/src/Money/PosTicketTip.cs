namespace DravaTra.Money;

public sealed class PosTicketTip { }
