namespace DravaTra.Money;

public enum StaffCredentialsMsg { }
