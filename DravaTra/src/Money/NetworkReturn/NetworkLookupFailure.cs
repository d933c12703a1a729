namespace DravaTra.Money.NetworkReturn;

/// <summary>A network receipt search that returned nothing usable, with the reason.</summary>
public sealed class NetworkLookupFailure(NetworkLookupError reason) : Exception("network receipt lookup: " + reason)
{
    public NetworkLookupError Reason { get; } = reason;
}
