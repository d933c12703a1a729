namespace DravaTra.Money.NetworkReturn;

public sealed class NetworkRefundTarget { }
