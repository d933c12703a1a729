namespace DravaTra.Money.PayLink;

public enum PosCallState { }
