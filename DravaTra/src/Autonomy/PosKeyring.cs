using Garvora.Sync.Autonomy;

namespace DravaTra.Autonomy;

/// <summary>The device key of this installation in a key store, named after the installation id.</summary>
public sealed class PosKeyring(IStationKeyStore keys, string installationId)
{
    public string KeyName => "pos-station-" + installationId;

    /// <summary>The device key; null when the store has none (never made, or lost with the OS profile).</summary>
    public IStationKey? Device()
    {
        try { return keys.Open(KeyName); }
        catch (System.Security.Cryptography.CryptographicException) { return null; }
    }

    /// <summary>A fresh device key, replacing any earlier one (a new registration).</summary>
    public IStationKey Renew() => keys.Create(KeyName);
}
