namespace DravaTra.Money.NetworkReturn;

/// <summary>
/// Why a receipt search in other locations failed: this till is offline (<see cref="Unreachable"/>),
/// or the server's answer — every location unavailable, or no location the account may search.
/// </summary>
public enum NetworkLookupError
{
    Unreachable,
    UNAVAILABLE,
    NO_TARGET_SCOPE,
}
