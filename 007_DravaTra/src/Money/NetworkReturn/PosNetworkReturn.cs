namespace DravaTra.Money.NetworkReturn;

public static class PosNetworkReturn { }
