namespace DravaTra.Money.NetworkReturn;

public enum NetworkLookupError { }
