namespace DravaTra.Money;

public sealed class StaffCredentialsFlow { }
